/*
 * Team button with a crest, label and halo; Awake fills any that are unassigned from components on
 * tweenTarget.
 */
using UnityEngine;

public class UITeamButton : UIButton {

	public TeamDBO Team;
	public UISprite Crest;
	public UILabel Label;
	public TweenScale Halo;

	protected virtual void Awake ()
	{
		if( Crest == null )
		{
			Crest = tweenTarget.GetComponent<UISprite>();
		}
		if( Label == null )
		{
			Label = tweenTarget.GetComponent<UILabel>();
		}
		if( Halo == null )
		{
			Halo = tweenTarget.GetComponent<TweenScale>();
		}
	}
}
