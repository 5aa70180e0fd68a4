/*
 * Shows a purchasable store item on up to three optional labels. Assigning Item fills name,
 * description and price, preferring localized texts and falling back to the plain name and
 * description, while a null item blanks every assigned label.
 */
using UnityEngine;

public class UIPurchasableItem : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel DescriptionLabel;
	public UILabel PriceLabel;

	protected IAPPurchasableItem _item;

	#region Properties

	public IAPPurchasableItem Item
	{
		get
		{
			return _item;
		}
		set
		{
			_item = value;

			if (value != null)
			{
				if (NameLabel != null)
				{
					NameLabel.text = 
						! string.IsNullOrEmpty(value.LocalizedName) ? 
						value.LocalizedName :
						value.Name;
				}

				if (DescriptionLabel != null)
				{
					DescriptionLabel.text = 
						! string.IsNullOrEmpty(value.LocalizedDescription) ? 
						value.LocalizedDescription :
						value.Description;
				}

				if (PriceLabel != null)
				{
					// Price has no unlocalized fallback, so an empty localized price leaves the
					// label blank.
					PriceLabel.text = 
						! string.IsNullOrEmpty(value.LocalizedPrice) ? 
						value.LocalizedPrice :
						string.Empty;
				}
			}
			else 
			{
				if (NameLabel != null)
				{
					NameLabel.text = string.Empty;
				}

				if (DescriptionLabel != null)
				{
					DescriptionLabel.text = string.Empty;
				}

				if (PriceLabel != null)
				{
					PriceLabel.text = string.Empty;
				}
			}
		}
	}
	
	#endregion
}
