/*
 * A firework rocket sprite. Launch puts the rocket on the Fireworks layer, plays the whistle and
 * tweens the rocket from a random point below the panel centre to a random point above it. When
 * the tween finishes, Explode plays the manager's colour tween, starts the fire particles, hides
 * the sprite, plays the blast sound and later destroys the object. Update keeps the smoke going
 * while the position tween is enabled.
 */
using UnityEngine;
using System.Collections;

public class RocketController : MonoBehaviour {
	//------------------------------------------
	//-------------ATRIBUTOS PUBLICOS-----------
	//------------------------------------------	
	//The panel where the sprite is anchored
	public UIPanel m_Root;
	
	//Limits for the destination
	public float m_WidthFactor;
	public float m_HeightFactorTop;
	public float m_HeightFactorTop2;
	public float m_HeightFactorBot;
	public float m_HeightFactorBot2;
	
	public ParticleSystem m_FireEmiter;
	public ParticleSystem m_SmokeEmiter;
	
	public AudioClip m_Whistle;
	public AudioClip m_Explode;
	
	
	public GameObject m_Manager;
	
	//------------------------------------------
	//---------------FUNCIONES------------------
	//------------------------------------------
	public IEnumerator Destroy(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		GameObject.Destroy(this.gameObject);
	}
	
	IEnumerator Explode(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		AudioSource l_Source = this.GetComponent<AudioSource>();
		l_Source.clip = m_Explode;
		l_Source.Play();
	}
	
	public void Launch()
	{
		this.gameObject.layer = LayerMask.NameToLayer("Fireworks");
		TweenPosition l_Tween = this.GetComponent<TweenPosition>();
		AudioSource l_Source = this.GetComponent<AudioSource>();
		
		l_Source.Stop();
		l_Source.clip = m_Whistle;
		l_Source.Play();
		
		// Half the panel size, so a factor of 1 reaches the panel edge; for example, a width of
		// 800 with m_WidthFactor 0.5 gives x in [-200, 200].
		float l_RootWidth = m_Root.width / 2;
		float l_RootHeight = m_Root.height / 2;
		
		float w = l_RootWidth*m_WidthFactor;
		l_Tween.from.x = UnityEngine.Random.Range(-w,w);
		float h = UnityEngine.Random.Range(m_HeightFactorBot,m_HeightFactorBot2);
		float l_y = l_RootHeight * h;
		// The start height is negated so the rocket begins below the centre, while to.y stays
		// positive.
		l_Tween.from.y = -l_y;
		
		l_Tween.ResetToBeginning();
		
		
		w = l_RootWidth*m_WidthFactor;
		l_Tween.to.x = UnityEngine.Random.Range(-w,w);
		h = UnityEngine.Random.Range(m_HeightFactorTop,m_HeightFactorTop2);
		l_y = l_RootHeight * h;
		l_Tween.to.y = l_y;
		
		// Binds the parameterless Explode overload, so the blast begins when the flight tween
		// finishes.
		EventDelegate.Add(l_Tween.onFinished,Explode);
		
		l_Tween.Play(true);
	}
	public void Explode()
	{
		TweenColor l_TweenColor = m_Manager.GetComponent<TweenColor>();
		
		l_TweenColor.ResetToBeginning();
		l_TweenColor.Play();
		
		m_FireEmiter.Play();
		m_SmokeEmiter.Stop();
		
		this.GetComponent<UISprite>().enabled = false;
		
		// Both coroutines start now and run side by side: the sound plays at 0.25 s and the object
		// is removed at 4 s.
		StartCoroutine(Explode(0.25f));
		
		StartCoroutine(Destroy(4f));
	}
	//------------------------------------------
	//------------------------------------------
	//-----------MONO FUNCTIONS-----------------
	//------------------------------------------
		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update () 
		{
			if(!m_SmokeEmiter.isPlaying && this.GetComponent<TweenPosition>().enabled)
			{
				m_SmokeEmiter.Play();
			}
			// Runs only while the root is off the Fireworks layer; it then sets the root and every
			// child, inactive ones included, to that layer.
			if(this.gameObject.layer != LayerMask.NameToLayer("Fireworks"))
			{
				
				foreach(Transform l_Child in this.gameObject.GetComponentsInChildren<Transform>(true))
				{
					l_Child.gameObject.layer = LayerMask.NameToLayer("Fireworks");
				}
			}
		}
	//------------------------------------------
	//------------------------------------------
	//------------------------------------------
	//------------------------------------------
}
