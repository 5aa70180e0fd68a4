/*
 * Display data for one coin pack, which CoinPrefabController.SetPrefabInfo reads. The sale text is
 * read from the XML attribute "Discount".
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class PurchasableCoin
{
    #region Public Fields

    [XmlAttribute("Id")]
    public string m_Id;
    [XmlAttribute("SpriteName")]
    public string m_SpriteName;
    [XmlAttribute("Description")]
    public string m_Description;
    public Vector2 m_SpriteDimensions;
    public Vector2 m_SpritePosition;
    [XmlAttribute("Discount")]
    public string m_Sale;
    public Color m_SaleColor;
    #endregion
}
