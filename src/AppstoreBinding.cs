using System.Collections.Generic;

using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Binding of the Android in-app billing plugin
/// </summary>
public sealed class AppstoreBinding
{
	/// <summary>
	/// The IAB wrapper object.used for set data toJava plugin.
	/// </summary>
	private static AndroidJavaObject	IABWrapperObj;	
	
	#region Public static function
	
	/// <summary>
	/// Appstore initialize.
	/// </summary>
	/// <param name='customerSecret'>
	/// Customer secret.Used for verify request from client
	/// </param>
	public static void	AppstoreInit(string customerSecret)
	{
		// This must run before any other call here; otherwise they hit a null wrapper. Each call
		// replaces the Java object, and the class name must match the plugin's.
		IABWrapperObj		= new AndroidJavaObject("com.IABManager.IABWrapper");
		IABWrapperObj.Call("AppstoreInit", 2, customerSecret);
	}

	/// <summary>
	/// Finishs the currently handled transaction.
	/// </summary>
	public static void	FinishTransaction()
	{
		IABWrapperObj.Call("FinishTransaction");
	}
	
	/// <summary>
	/// Check the device can make store transaction.
	/// </summary>
	public static bool	CanMakePurchase()
	{
		// AndroidJavaObject only works in an Android player.
		return IABWrapperObj.Call<bool>("CanMakePurchase");
	}
	
	/// <summary>
	/// Checks whether the product list is loaded in the java plugin.
	/// </summary>
	public static bool	ProductListLoaded()
	{
		return IABWrapperObj.Call<bool>("ProductListLoaded");
	}
	
	/// <summary>
	/// Loads the product list in java plugin.
	/// </summary>
	/// <param name='itemList'>
	/// item list
	/// </param>
	public static void	LoadProductList(List<AppstoreItem> itemList)
	{
		// Sent as JSON of the items' public properties, which the plugin reads by name.
		string	json		= JsonWriter.Serialize(itemList);
		IABWrapperObj.Call("LoadProductList", json);
	}
	
	/// <summary>
	/// Buys the product.
	/// </summary>
	/// <param name='appstoreItem'>
	/// Product.
	/// </param>
	public static void	BuyProduct(AppstoreItem appstoreItem)
	{
		string	json		= JsonWriter.Serialize(appstoreItem);
		IABWrapperObj.Call("BuyProduct", json);
	}
	#endregion
}
