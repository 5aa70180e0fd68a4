/*
 * Serializable description of one store product in the game's own type. It is filled either from a
 * Unibiller PurchasableItem or from explicit values. Id, Name, Description and SpriteName are XML
 * attributes, PurchaseType is excluded from XML, and the other public fields serialize as
 * elements.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;


[Serializable]
public class IAPPurchasableItem
{
	#region Public Fields

	[XmlAttribute("Id")]
	public string Id;
	[XmlAttribute("Name")]
	public string Name;
	[XmlAttribute("Description")]
	public string Description;
	public string LocalizedName;
	public string LocalizedDescription;
	public string LocalizedPrice;
	public string PlatformId;
	[XmlIgnore]
	public IAPPurchaseType PurchaseType;
	[XmlAttribute("SpriteName")]
	public string m_SpriteName;
	public Vector2 m_SpriteDimensions;
	public Color32 m_BackgroundColor;

	#endregion

	#region Constructors

	/// <summary>
	/// XmlSerializer needs this parameterless constructor to create instances.
	/// </summary>
	public IAPPurchasableItem()
	{
	}

	/// <summary>
	/// A null item throws ArgumentNullException; the IAP wrapper checks for null before calling.
	/// Neither constructor sets the sprite name, the sprite dimensions or the background color.
	/// </summary>
	public IAPPurchasableItem(PurchasableItem item)
	{
		if (item == null)
		{ throw new ArgumentNullException("item"); }

		this.Id = item.Id;
		this.Name = item.name;
		this.Description = item.description;
		this.LocalizedName = item.localizedTitle;
		this.LocalizedDescription = item.localizedDescription;
		this.LocalizedPrice = item.localizedPriceString;
		this.PlatformId = item.LocalId;
		this.PurchaseType = item.PurchaseType.ToIAPPurchaseType();
	}

	public IAPPurchasableItem(
		string id, string name, string description, string localizedName, string localizedDescription, string localizedPrice, string platformId,
		IAPPurchaseType purchaseType)
	{
		this.Id = id;
		this.Name = name;
		this.Description = description;
		this.LocalizedName = localizedName;
		this.LocalizedDescription = localizedDescription;
		this.LocalizedPrice = localizedPrice;
		this.PlatformId = platformId;
		this.PurchaseType = purchaseType;
	}

	#endregion
}
