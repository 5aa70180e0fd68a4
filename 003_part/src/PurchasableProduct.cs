/*
 * Serializable data for one booster product, which ProductPrefabController.SetPrefabInfo reads.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class PurchasableProduct
{
    #region Public Fields

    [XmlAttribute("Id")]
    public string m_Id;
    [XmlAttribute("URL")]
    public string m_Url;
    [XmlAttribute("Title")]
    public string m_Title;
    [XmlAttribute("Description")]
    public string m_Description;
    [XmlAttribute("Price")]
    public int m_Price;
    [XmlAttribute("Sale")]
    public string m_Sale;
    /// <summary>
    /// This is the number of seconds until the product can be bought; zero or less means it is
    /// available now.
    /// </summary>
    [XmlAttribute("Time")]
    public float m_Time;
    /// <summary>
    /// When this is false, the entry shows DisabledText and cannot be clicked.
    /// </summary>
    [XmlAttribute("Available")]
    public bool m_Available;
    [XmlAttribute("DisabledText")]
    public string m_DisabledText;

    public Color m_SaleColor;

    [XmlAttribute("SpriteName")]
    public string m_SpriteName;
    public Vector2 m_SpriteDimensions;
    public Vector2 m_SpritePosition;
    public Color m_BackgroundColor;
    #endregion
}
