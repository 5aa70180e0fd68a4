using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using BRANOLIO.Extensions.UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PurchaseManager : MonoBehaviour
{
	//------------------------------------------
	//-------------ATRIBUTOS PUBLICOS-----------
	//------------------------------------------

	public QuizGUI m_QuizManager;

	//La prefab de los coins
	public GameObject m_CoinPrefab;
	//La prefab de los productos
	public GameObject m_ProductPrefab;
	//Donde van los prefabs de los botones de IAP
	public GameObject m_ParentObject;
	//Cuantos botones ponemos pr columna
	public int m_NumberOfElements;
	//Margen
	public Vector2 m_Margin;
	//Distancia entre botones
	public Vector2 m_ButtonDistance;
	//Dividir por filas
	public bool m_SortByRows;
	//La lista de prefabs de IAP creados por nosotros
	public List<GameObject> m_GeneratedObjectsIAP;
	//La lista de prefabs de los productos creados por nosotros
	public List<GameObject> m_GeneratedObjectsProducts;
	//Atlas para los logos de la compra de la moneda
	public UIAtlas m_PurchasesAtlas;
	//Lista de informacion de compra enviada por el backend
	public List<PurchasableCoin> m_PurchasableCoins;
	//Lista de informacion de compra enviada por el backend
	public List<PurchasableProduct> m_PurchasableProducts;
	//Lista de compras realizadas
	public List<string> m_Receipts;
	public AudioClip SuccessScoreSound;
	//------------------------------------------
	//---------------FUNCIONES------------------
	//------------------------------------------
	//Para establecer los valores iniciales para este script
	public void StartValues(GameObject grid,Vector2 margin,Vector2 buttonDistance,bool sortByRows = false,int numberOfElements = 1)
	{
		m_ParentObject = grid;
		m_ButtonDistance = buttonDistance;
		m_Margin = margin;
		m_SortByRows = sortByRows;
		if(numberOfElements > 0){
			m_NumberOfElements = numberOfElements;
		}
	}
	//Rellenamos informacion de los botones de compra
	public void FillInapDataFromBackend(object data)
	{
		// The list is cleared before the null check, so null data leaves the shop with no coin
		// packs instead of the previous ones.
		m_PurchasableCoins.Clear();
		//Parseamos la informacion y crear los elementos que vamos a poder seleccionar en la interfaz.
		if(data == null)
		{
			Debug.LogError("Null data recieved");
			return;
		}
		// A non-dictionary payload makes dict null and the next line throws; a missing "Packs" key
		// throws KeyNotFoundException.
		Dictionary<string,object> dict = data as Dictionary<string,object>;
		List<object> packs = (List<object>)dict["Packs"];
		for(int i = 0;i < packs.Count;i++)
		{
			Dictionary<string,object> purchase = packs[i] as Dictionary<string,object>;
			PurchasableCoin newPoint = new PurchasableCoin();
			// Every key read with the indexer is required; a missing one throws and stops the
			// loop, keeping only the packs added so far.
			newPoint.m_Id = purchase["Purchase_Id"].ToString();
			newPoint.m_SpriteName = purchase["Sprite_Name"].ToString();
			newPoint.m_Description = purchase["Purchase_Description"].ToString();
			//Dimensiones del sprite
			newPoint.m_SpriteDimensions.x = int.Parse(purchase["Sprite_Dimension_Width"].ToString());
			newPoint.m_SpriteDimensions.y = int.Parse(purchase["Sprite_Dimension_Height"].ToString());
			//La posicion del sprite
			newPoint.m_SpritePosition.x = float.Parse(purchase["Sprite_Position_X"].ToString());
			newPoint.m_SpritePosition.y = float.Parse(purchase["Sprite_Position_Y"].ToString());
			//Los numeros llegan de 1-255 y tenemos que pasar a 0-1 para asignarlos a Color
			newPoint.m_SaleColor.r = float.Parse(purchase["Sprite_Rgba_R"].ToString())/255f;
			newPoint.m_SaleColor.g = float.Parse(purchase["Sprite_Rgba_G"].ToString())/255f;
			newPoint.m_SaleColor.b = float.Parse(purchase["Sprite_Rgba_B"].ToString())/255f;
			newPoint.m_SaleColor.a = float.Parse(purchase["Sprite_Rgba_A"].ToString())/255f;
			// The discount text is optional for coin packs and falls back to an empty string.
			if(purchase.ContainsKey("Discount_Text"))
			{
				newPoint.m_Sale = purchase["Discount_Text"].ToString();
			}
			else
			{
				newPoint.m_Sale = string.Empty;
			}
			m_PurchasableCoins.Add(newPoint);
		}
	}
	//Borra los prefabs de IAP
	public void DeletePrefabsIAP()
	{
		for(int i = 0;i < m_GeneratedObjectsIAP.Count;i++)
		{
			//Destruimos todos los objetos generados
			GameObject.Destroy(m_GeneratedObjectsIAP[i]);
		}
		//Y vaciamos la lista
		m_GeneratedObjectsIAP.Clear();
	}
	//Genera el prefab de IAP con el id en concreto
	public void GeneratePrefabIAP(string id)
	{
		// Looks up the store item by id, then builds its button through the overload below.
		GeneratePrefabIAP(IAP.GetPurchasableItemById(id));
	}
	/// <summary>
	/// Matches the store item to the backend pack by exact id and returns null when no pack
	/// matches, so the button's controller gets null info.
	/// </summary>
	public PurchasableCoin GetCoinInfo(IAPPurchasableItem item)
	{
		for(int i = 0;i < m_PurchasableCoins.Count;i++)
		{
			if(item.Id == m_PurchasableCoins[i].m_Id)
			{
				return m_PurchasableCoins[i];
			}
		}
		return null;
	}
	//Misma funcion pero con un item ya creado
	public void GeneratePrefabIAP(IAPPurchasableItem item)
	{
		GameObject newPrefab = NGUITools.AddChild(m_ParentObject,m_CoinPrefab);
		Debug.Log("Antes del SetPrefabInfo");
		newPrefab.GetComponent<CoinPrefabController>().SetPrefabInfo(item,GetCoinInfo(item),this);		
		Debug.Log("this.m_GeneratedObjectsIAP.count "+this.m_GeneratedObjectsIAP.Count);
		m_GeneratedObjectsIAP.Add(newPrefab);
	}
	//Te  genera una lista de de objetos IAP
	public void GenerateListPrefabsIAP(List<IAPPurchasableItem> items)
	{
		for(int i = 0;i < items.Count;i++)
		{
			//Llamamos a la funcion que nos genera cada coin buyer
			GeneratePrefabIAP(items[i]);
		}
		//Una vez generados los Coin buyers reajustamos el gameobject padre para que le quepan los botones
		RepositionParentObject(m_GeneratedObjectsIAP);
	}
	//Una funcion para poder convertir la lista que te proporciona Unibill en una lista standard
	public List<IAPPurchasableItem> ConvertFromCollection(ReadOnlyCollection<IAPPurchasableItem> collection)
	{
		List<IAPPurchasableItem> results = new List<IAPPurchasableItem>();
		for(int i = 0;i < collection.Count;i++)
		{
			results.Add(collection[i]);
		}
		return results;
	}
	public void GenerateAllIAP()
	{
		GenerateListPrefabsIAP(ConvertFromCollection(IAP.GetPurchasableItems()));
	}
	//Funcion para reajustar el padre de los botones IAP y los productos
	public void RepositionParentObject(List<GameObject> buttons)
	{
		int count = buttons.Count;
		BoxCollider collider = m_ParentObject.GetComponent<BoxCollider>();
		// With a single button, or no collider, nothing is moved or resized.
		if(count > 1 && m_NumberOfElements > 0 && collider != null)
		{
			Vector3 size = collider.size;
			size.y = 0;
			//Damos por buena la posición y resizeamos el padre
			collider.size = size;
			//Colocamos el primero en su sitio el resto cuelga , sitio establecido al rededor del primero
			//Nos hace falta la altura del padre y el ancho, a pincho
			GameObject first = buttons[0];
			float parentObjectWidth = m_ParentObject.transform.parent.GetComponent<UISprite>().width;
			float parentObjectHeight = m_ParentObject.transform.parent.GetComponent<UISprite>().height;
			Vector3 reposition = first.transform.localPosition;
			// Puts the first button's left edge m_Margin.x in from the panel's left edge. For
			// example, a 600-wide panel, a 200-wide background at x 0 and a margin of 10 give 10 -
			// 300 + 100 = -190.
			reposition.x = m_Margin.x - parentObjectWidth/2 +first.transform.FindChild("Background").GetComponent<UISprite>().width/2 + Mathf.Abs(first.transform.FindChild("Background").transform.localPosition.x);
			reposition.y = m_Margin.y;
			
			//Se lo ponemos
			first.transform.localPosition = reposition;
			
			//Ya hemos reposicionado el primero por lo tanto empezamos el siguiente elemento con count 1
			for(int i = 1;i < count;i++)
			{
				//Los dos valores a reajustar
				int row,column;
				//Si es por filas
				if(m_SortByRows)
				{
					// Sorting by rows fills each row across before moving down: with 3 per row,
					// index 4 goes to row 1, column 1.
					column = i%m_NumberOfElements;
					row = i/m_NumberOfElements;
				}
				else
				{
					//Por defecto es por columnas por eso la row se reajusta con el "volumen" el sitio que ocupa 
					row = i%m_NumberOfElements;
					// By default each column fills downward first: with 3 per column, index 4 goes
					// to row 1, column 1 and index 2 to row 2, column 0.
					column = i/m_NumberOfElements;
				}
				//Sacamos el siguiente elemento
				GameObject nextObject = buttons[i];
				float posY = first.transform.localPosition.y;
				float firstHalfHeight = (first.transform.FindChild("Background").GetComponent<UISprite>().height)/2;
				float nextHalfHeight = (nextObject.transform.FindChild("Background").GetComponent<UISprite>().height)/2;
				
				// The step down uses the half-heights of the first and current buttons plus the
				// spacing, so it assumes every button is as tall as these two. For example,
				// heights of 100 and a spacing of 10 give a step of -110 per row.
				float finalPosY =  posY + row*(-firstHalfHeight-m_ButtonDistance.y-nextHalfHeight);
				
				
				float firstPosX = first.transform.localPosition.x;
				float firstHalfWidth = (first.transform.FindChild("Background").GetComponent<UISprite>().width)/2;
				float nextHalfWidth = (nextObject.transform.FindChild("Background").GetComponent<UISprite>().width)/2;
				
				// The horizontal step is built the same way from half-widths and
				// m_ButtonDistance.x.
				float finalPosX = firstPosX + column*((firstHalfWidth)+m_ButtonDistance.x+nextHalfWidth);
				
				Vector3 nextPosition = nextObject.transform.localPosition;
				nextPosition.y = finalPosY;
				nextPosition.x = finalPosX;
				//Por fin ponemos el objeto hermano en su sitio
				nextObject.transform.localPosition = nextPosition;
			}
			// The content height is taken from the lowest button: the last one by rows, the last
			// of the first column by columns.
			int lowest = m_SortByRows ? count - 1 : Mathf.Min(count, m_NumberOfElements) - 1;
			size.y = Mathf.Abs(buttons[lowest].transform.localPosition.y) + buttons[lowest].transform.FindChild("Background").GetComponent<UISprite>().height;
			//Lo que estamos haciendo es asignar el tamaño correcto despues de todo el reprocesamiento para que la UIScrollView se le quede pequeña a larga dependiendo del tamaño del boxcollider
			collider.enabled = false;
			if(size.y > parentObjectHeight)//Solo si el tamaño es mayor que el tamaño del parent ya damos por bueno el Scrollbar
			{
				collider.enabled = true;
				collider.size = size;
				
				size = collider.center;
				// Shifts the collider's centre down by half its height so it spans from the
				// parent's origin downward over the buttons.
				size.y = -collider.size.y/2;
				collider.center = size;
				// Makes each button draggable with the parent so dragging a button scrolls the
				// list.
				for(int i = 0;i < count;i++)
				{
					if(buttons[i].GetComponent<ProductPrefabController>() != null)
					{
						buttons[i].GetComponent<ProductPrefabController>().SetPrefabDragableParent(m_ParentObject);
					}
					if(buttons[i].GetComponent<CoinPrefabController>() != null)
					{
						buttons[i].GetComponent<CoinPrefabController>().SetPrefabDragableParent(m_ParentObject);
					}
				}
			}
		}
	}
	public void GenerateTestPrefab()
	{
		GeneratePrefabIAP("Quataza.JALMETRAQuiz.RellenarPartidas");
		RepositionParentObject(m_GeneratedObjectsIAP);
	}
	private void AddReceiptToList(IAPPurchasableItem obj)
	{
	}
	private void PurchaseFailedIAP(IAPPurchasableItem item)
	{
		Debug.LogError("Ha fallado la compra del item " + item.Name);
		Debug.LogError("Errores del unibiller:");
		for(int i = 0;i < IAP.Errors.Count;i++)
		{
			Debug.LogError(IAP.Errors[i]);
		}
		m_QuizManager.LoadErrorPanel(new JsonError(JsonStatus.InAppPurchaseError, item.Id), null);
	}
	private void PlayAudio()
	{
		audio.clip = SuccessScoreSound;
		audio.Play();
	}
	private void PurchaseSuccesfulIAP(IAPPurchasableItem item)
	{
		PlayAudio();
		Debug.LogError("Item comprado exitosamente: " + item.Name);
		Debug.LogError("Description: " + item.Description);
		Debug.LogError("Localized description: " + item.LocalizedDescription);
		Debug.LogError("Price: " + item.LocalizedPrice);
		
		// The null check here has no effect, because item.Name was already read above. The last
		// receipt is taken as the one for this purchase, and null is sent when there are none.
		ReadOnlyCollection<string> m_Receipts = IAP.GetAllPurchaseReceipts(item != null ? item.Id : null);
		m_QuizManager.SendPurchaseInfo(item.Id,m_Receipts.Count>0 ? m_Receipts[m_Receipts.Count-1] : null);
	}
	private void PurchaseCancelledIAP(IAPPurchasableItem item)
	{
		Debug.Log("User cancelled the purchase of Item: " + item.Id);
		// Fades the screen back in, undoing the fade-out started in PurchaseItemIAP.
		CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeIn());
	}
	public void PurchaseItemIAP(string itemID)
	{

		// The store purchase starts only after the fade-out completes; the outcome arrives through
		// the IAP events hooked in Init.
		CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeOut(delegate
		{
			IAP.InitiatePurchase(itemID);
		}));
	}
	public void PurchaseItemIAPTest()
	{
		this.PurchaseItemIAP("Quataza.JALMETRAQuiz.RellenarPartidas");
	}
	//Rellenamos informacion de los productos comprables
	public void FillProductDataFromBackend(object data)
	{
		// As with coins, the list is emptied even when the data turns out to be null.
		m_PurchasableProducts.Clear();
		//Parseamos la informacion y crear los elementos que vamos a poder seleccionar en la interfaz.
		if(data == null)
		{
			Debug.LogError("Null data recieved");
			return;
		}
		Dictionary<string,object> dict = data as Dictionary<string,object>;
		List<object> boosters = (List<object>)dict["Boosters"];
		for(int i = 0;i < boosters.Count;i++)
		{
			Dictionary<string,object> boost = boosters[i] as Dictionary<string,object>;
			PurchasableProduct newPoint = new PurchasableProduct();
			newPoint.m_Id = boost["Booster_Id"].ToString();
			newPoint.m_Title = boost["Name"].ToString();
			newPoint.m_Description = boost["Description"].ToString();
			// Price and the "User_Available" count must be integer strings; int.Parse throws on
			// anything else.
			newPoint.m_Price = int.Parse(boost["Price"].ToString());
			newPoint.m_Time = float.Parse(boost["Expiration"].ToString());
			//Color del background
			newPoint.m_BackgroundColor.r = float.Parse(boost["Background_Rgba_R"].ToString())/255f;
			newPoint.m_BackgroundColor.g = float.Parse(boost["Background_Rgba_G"].ToString())/255f;
			newPoint.m_BackgroundColor.b = float.Parse(boost["Background_Rgba_B"].ToString())/255f;
			newPoint.m_BackgroundColor.a = float.Parse(boost["Background_Rgba_A"].ToString())/255f;
			//Color del sale
			newPoint.m_SaleColor.r = float.Parse(boost["Sprite_Rgba_R"].ToString())/255f;
			newPoint.m_SaleColor.g = float.Parse(boost["Sprite_Rgba_G"].ToString())/255f;
			newPoint.m_SaleColor.b = float.Parse(boost["Sprite_Rgba_B"].ToString())/255f;
			newPoint.m_SaleColor.a = float.Parse(boost["Sprite_Rgba_A"].ToString())/255f;
			//Parte del logo
			newPoint.m_SpriteName = boost["Sprite_Name"].ToString();
			//Dimensiones del logo
			newPoint.m_SpriteDimensions.x = int.Parse(boost["Sprite_Dimension_Width"].ToString());
			newPoint.m_SpriteDimensions.y = int.Parse(boost["Sprite_Dimension_Height"].ToString());
			//La posicion en el atlas del logo
			newPoint.m_SpritePosition.x = float.Parse(boost["Sprite_Position_X"].ToString());
			newPoint.m_SpritePosition.y = float.Parse(boost["Sprite_Position_Y"].ToString());
			//El label de descuento
			newPoint.m_Sale = boost["Discount_Text"].ToString();
			//Parte de si esta disponible
			newPoint.m_Available = int.Parse(boost["User_Available"].ToString()) > 0;
			
			m_PurchasableProducts.Add(newPoint);
			// The item is already in the list, so this assignment still reaches the listed object;
			// a missing "Text_After" throws here after the add.
			newPoint.m_DisabledText = boost["Text_After"].ToString();
		}
		
	}
	//Borra los prefabs de productos
	public void DeletePrefabsProducts()
	{
		Debug.Log("DeletePrefabsProducts");
		for(int i = 0;i < m_GeneratedObjectsProducts.Count;i++)
		{
			Debug.Log("int: " + i);
			//Destruimos todos los objetos generados
			GameObject.Destroy(m_GeneratedObjectsProducts[i]);
		}
		//Y vaciamos la lista
		m_GeneratedObjectsProducts.Clear();
		float height = m_ParentObject.transform.parent.gameObject.GetComponent<UISprite>().height;
		// Moves the scroll content back to the top edge of the panel: a 400-high panel puts it at
		// y 200.
		m_ParentObject.transform.localPosition = new Vector3(0,height/2,0);
	}
	public void GenerateTestProduct()
	{
		GeneratePrefabProducts("Refilsdl");
	}
	public void GeneratePrefabProducts(string id)
	{
		// Matches by substring, so a short id can match several boosters, and Find returns the
		// first one in list order.
		PurchasableProduct item = m_PurchasableProducts.Find(x => x.m_Id.Contains(id));//Esto es por si un dia cambiamos los prefijos y no nos diera error en el parseo
		if(item != null)
		{
			Debug.Log("l_product.nombre : " + item.m_Title);
			GeneratePrefabProducts(item);
		}
		else
		{
			Debug.LogError("Product '" + id + "' not found on products' list");
		}
	}
	//Misma funcion pero con un item ya creado
	public void GeneratePrefabProducts(PurchasableProduct product)
	{
		GameObject newPrefab = NGUITools.AddChild(m_ParentObject,m_ProductPrefab);
		newPrefab.GetComponent<ProductPrefabController>().SetPrefabInfo(product,this);
		m_GeneratedObjectsProducts.Add(newPrefab);
	}
	//Te  genera una lista de de objetos IAP
	public void GenerateListPrefabsProducts(List<PurchasableProduct> products)
	{
		for(int i = 0;i < products.Count;i++)
		{
			//Llamamos a la funcion que nos genera cada coin buyer
			GeneratePrefabProducts(products[i]);
		}
		//Una vez generados los Coin buyers reajustamos el gameobject padre para que le quepan los botones
		RepositionParentObject(m_GeneratedObjectsProducts);
	}
	public void GenerateAllProducts()
	{
		GenerateListPrefabsProducts(m_PurchasableProducts);
	}
	public void PurchaseProduct(string productId)
	{
		PurchasableProduct item = m_PurchasableProducts.Find(x => x.m_Id.Contains(productId));//Esto es por si un dia cambiamos los prefijos y no nos diera error en el parseo
		if(item != null)
		{
			// The coin check happens on the client before the server request; failing it only
			// shows the no-coins popup.
			if(!m_QuizManager.CheckCoins(item.m_Price))
			{
				Debug.LogError	("No hay monedas suficientes para la compra que cuesta "+item.m_Price + " Ir al GetCoins");
				m_QuizManager.m_NoCoinsPopUp.SetActive(true);
			}
			else
			{
			Debug.Log("FadeOut");
			CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeOut());
				m_QuizManager.PurchaseProduct(item);
			}
		}
		else
		{
			Debug.LogError("Product '" + productId + "' not found on products' list");
		}
	}

	public void Refill()
	{
		// Grants 100000 games as the refill and then reloads the games bar. Both errors send the
		// user back to the products screen.
		CoroutineExtensions.BeginCoroutine(m_QuizManager.GetBackend().AddGames(100000,
		                                                        "refill",
		delegate(int numgames,bool transactionInProgress){
			CoroutineExtensions.BeginCoroutine(m_QuizManager.GetBackend().GetAvailableGamesInformation(m_QuizManager.GetMoreGamesBar.UpdateAvailableGamesInformation,
			                                                                            delegate(JsonError error) { m_QuizManager.LoadErrorPanel(error, m_QuizManager.GoToGetProducts); }));
		},delegate(JsonError error) { m_QuizManager.LoadErrorPanel(error, m_QuizManager.GoToGetProducts); }));
	}
	public void DoubleGames(DoubleGamesPeriod period)
	{
		CoroutineExtensions.BeginCoroutine(m_QuizManager.GetBackend().DoubleGames(period,
		                                                        "double",
		                                                        delegate(int nummaxgames,bool transactionInProgress){
			CoroutineExtensions.BeginCoroutine(m_QuizManager.GetBackend().GetAvailableGamesInformation(m_QuizManager.GetMoreGamesBar.UpdateAvailableGamesInformation,
			                                                                            delegate(JsonError error) { m_QuizManager.LoadErrorPanel(error, m_QuizManager.GoToGetProducts); }));
		},delegate(JsonError error) { m_QuizManager.LoadErrorPanel(error, m_QuizManager.GoToGetProducts); }));

	}

	public void PurchaseSuccesfulProduct(PurchasableProduct product,object json)
	{
		PlayAudio();
		Dictionary<string,object> dict = json as Dictionary<string,object>;
		// Subtracts the difference between the local count and the server's "Coins_Total", so the
		// local count ends equal to the server's total.
		m_QuizManager.RemoveCoins(m_QuizManager.m_NumberOfCoins - int.Parse(dict["Coins_Total"].ToString()));
		// The booster id must be a numeric string; int.Parse throws otherwise and skips the reload
		// below. 1 is a refill, 2 doubles games for a week and 3 for a season.
		switch(int.Parse(product.m_Id))
		{
			case 1:
				Debug.Log("Refill product bought");
				Refill();
				break;
			case 2:
				Debug.Log("WeekBonus product bought");
				DoubleGames(DoubleGamesPeriod.Week);
				break;
			case 3:
				Debug.Log("ThreeMonthBonus product bought");
				DoubleGames(DoubleGamesPeriod.Season);
				break;
			default:
				Debug.LogError("Purchase succesful but there was nor handler for it");
				break;
		}
		CoroutineExtensions.BeginCoroutine(m_QuizManager.ReloadProducts());
	}
	//------------------------------------------
	//------------------------------------------
	//-----------MONO FUNCTIONS-----------------
	//------------------------------------------
	public void Init()
	{
		// Subscribe only once; each extra call adds the handlers again and makes every purchase
		// event fire more than once.
		Debug.LogError("PurchaseManager::Init()");
		IAP.OnPurchaseComplete += PurchaseSuccesfulIAP;
		IAP.OnPurchaseCancelled += PurchaseCancelledIAP;
		IAP.OnPurchaseFailed += PurchaseFailedIAP;
	}
	public void Update()
	{
		// Layout is recomputed every frame, so buttons keep their places even when their sprite
		// sizes change after they are created.
		RepositionParentObject(m_GeneratedObjectsProducts);	
		RepositionParentObject(m_GeneratedObjectsIAP);
	}
	//------------------------------------------
	//------------------------------------------
	//------------------------------------------
	//------------------------------------------
		[XmlRoot("PurchasableProduct")]	
		public class ProductWrapper
		{
			[XmlArray("Products")]
			[XmlArrayItem("Product")]
			public List<PurchasableProduct> m_PurchasableProducts;
		}
		[XmlRoot("PurchasableCoin")]
		public class CoinWrapper
		{
			[XmlArray("Coins")]
			[XmlArrayItem("Coin")]
			public List<PurchasableCoin> m_PurchasableCoins;
		}
		public class PurchasableCoinsIcons
		{
		}
}
/// <summary>
/// Converts unibill enums and types to our IAP api counterparts.
/// </summary>
public static class UnibillExtensions
{
    /// <summary>
    /// Converts the UnibillError enum to the IAP api IAPError enum.
    /// </summary>
    /// <returns>The converted IAPError enum.</returns>
    public static IAPError ToIAPError(this UnibillError error)
    {
        switch (error)
        {
            case UnibillError.UNIBILL_BILLER_INITIALIZATION_FAILED:
                return IAPError.BillingServiceNotInitialized;
            case UnibillError.UNIBILL_ITEM_ALREADY_PURCHASED:
                return IAPError.ProductAlreadyPurchased;
            case UnibillError.UNIBILL_INVALID_PURCHASABLE_ITEM_ID:
            case UnibillError.UNIBILL_ITEM_UNAVAILABLE:
            case UnibillError.UNIBILL_IOS_EXCEPTION_DURING_PURCHASE:
            case UnibillError.UNIBILL_IOS_UNRECOGNISED_TRANSACTION:
            case UnibillError.UNIBILL_NOT_INITIALISED:
            case UnibillError.UNIBILL_USER_CANCELLED:
                return IAPError.AttemptingToPurchaseUnknownProduct;
            case UnibillError.UNIBILL_INVALID_OPERATION_WITH_INFOCACHE_EMPTY_ATTEMPTING_WRITE:
            case UnibillError.UNIBILL_INVALID_REQUEST_TO_IS_PURCHASED:
            case UnibillError.UNIBILL_USER_PREVIOUSLY_CANCELLED:
                return IAPError.AttemptingToRetrieveUnknownProduct;
            case UnibillError.UNIBILL_ANDROID_EXCEPTION_DURING_PURCHASE:
            case UnibillError.UNIBILL_INVALID_PURCHASABLE_INVENTORY:
            case UnibillError.UNIBILL_IOS_EXCEPTION_DURING_RESTORE:
            case UnibillError.UNISTORE_INVENTORY_MISALIGNED_ITEM_MISSING_FROM_STORE_INVENTORY:
            case UnibillError.UNIBILL_INVALID_SUBSCRIPTION_ITEM:
            case UnibillError.UNIBILL_ATTEMPTING_TO_PURCHASE_UNAVAILABLE_ITEM:
                return IAPError.MissingProduct;
            case UnibillError.UNIBILL_IOS_EMPTY_RECEIPT:
            case UnibillError.UNIBILL_IOS_FAILED_TO_RETREIVE_RECEIPT:
            case UnibillError.UNIBILL_INVALID_PURCHASE_RESPONSE:
            case UnibillError.UNIBILL_ITEM_MULTIPLIED_IN_STORE_INVENTORY:
            case UnibillError.UNIBILL_NO_ITEMS_AVAILABLE_FOR_PURCHASE:
            case UnibillError.UNIBILL_AMAZON_USER_CANCELLED_PURCHASE:
            case UnibillError.UNISTORE_INVENTORY_MERGE_ISSUE_MANY_TO_ONE:
                return IAPError.NoProductReturned;
            case UnibillError.UNIBILL_STORE_ERROR:
            case UnibillError.UNIBILL_POSSIBLE_INTERNET_CONNECTION_FAILURE:
                return IAPError.BillingServiceUnavailable;
            case UnibillError.UNIBILL_IAP_DISABLED:
            case UnibillError.UNIBILL_INVENTORIES_UNEQUAL_LENGTHS:
            case UnibillError.UNIBILL_INVENTORIES_NOT_PRESENT:
            case UnibillError.UNISTORE_INVENTORY_MISALIGNED:
                return IAPError.BillingServiceConfigurationError;
            case UnibillError.UNIBILL_FAIL_INFO_CACHE_FILE_NOT_LOADED:
                return IAPError.CriticalError;
            default:
                return IAPError.CriticalError;
        }
    }

    /// <summary>
    /// Converts the unibill PurchaseType enum to the IAP api IAPPurchaseType enum.
    /// </summary>
    /// <returns>The converted IAPPurchaseType enum.</returns>
    public static IAPPurchaseType ToIAPPurchaseType(this PurchaseType type)
    {
        switch (type)
        {
            case PurchaseType.Consumable:
                return IAPPurchaseType.Consumable;
            case PurchaseType.NonConsumable:
                return IAPPurchaseType.NonConsumable;
            default:
                return IAPPurchaseType.Subscription;
        }
    }

    /// <summary>
    /// Converts the unibill UnibillState enum to the IAP api IAPState enum.
    /// </summary>
    /// <returns>The converted IAPState enum.</returns>
    public static IAPState ToIAPState(this UnibillState state)
    {
        switch (state)
        {
            case UnibillState.CRITICAL_ERROR:
                return IAPState.CriticalError;
            case UnibillState.SUCCESS_WITH_ERRORS:
                return IAPState.SuccessWithErrors;
            default:
                return IAPState.Success;
        }
    }
}
