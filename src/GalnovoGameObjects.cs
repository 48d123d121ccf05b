/*
 * Defines a store purchase item and its payment transaction as they pass between the store plugin
 * and the backend. AppstoreItem is built either from raw fields, where the price string is parsed,
 * or from a DictionaryExtended, and ToDict writes back the same keys the dictionary constructor
 * reads, nesting PaymentTransaction.ToDict when a transaction is attached. AppstoreBinding
 * serializes AppstoreItem with JsonFx before handing it to the Java plugin.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;

[Serializable]
public sealed class AppstoreItem
{
	/// <summary>
	/// Stored under the "_id" key both when read from a dictionary and in ToDict.
	/// </summary>
	public int ID { get; set; }

	/// <summary>
	/// The localized fields are neither read by the dictionary constructor nor written by ToDict,
	/// so they do not survive a dictionary round trip.
	/// </summary>
	public string localizedTitle { get; set; } // Extra data
	public string localizedDescription { get; set; } // Extra data
	public string localizedPriceString { get; set; } // Extra data
	public string currency { get; set; }
	public string locale { get; set; }

	public float price { get; set; }

	public string itemId { get; set; }
	public string productId { get; set; }
	public int productType { get; set; }
	/// <summary>
	/// Holds the Consumable enum as its int value.
	/// </summary>
	public int consumable { get; set; }

	public PaymentTransaction PaymentTransaction { get; set; }

	public string token { get; set; }
	public string userId { get; set; }

	public AppstoreItem()
	{
	}

	public AppstoreItem(
		int id,
		int productType,
		string productId,
		string itemId,
		string price,
		Consumable consumable,
		PaymentTransaction transaction = null,
		string token = "",
		string userId = ""
		)
	{
		this.ID = id;
		this.itemId = itemId;
		this.productId = productId;
		this.productType = productType;

		float priceValue;
		// A dollar sign is stripped before parsing, so "$4.99" gives 4.99f; if parsing fails,
		// TryParse leaves priceValue at 0, which becomes the price.
		float.TryParse(price.Replace("$", String.Empty), out priceValue);
		this.price = priceValue;
		this.consumable = (int) consumable;
		this.PaymentTransaction = transaction;
		this.token = token;
		this.userId = userId;
	}

	public AppstoreItem(DictionaryExtended dict)
	{
		this.ID = dict.Get<int>("_id");
		this.itemId = dict.Get<string>("itemId");
		this.productId = dict.Get<string>("productId");
		this.productType = dict.Get<int>("productType");
		this.consumable = dict.Get<int>("consumable");
		// Convert.ToSingle accepts whatever numeric type the parsed value was boxed as, so a
		// double 0.99 or a long 5 both become a float.
		this.price = Convert.ToSingle(dict.Get<object>("price"));
		this.token = dict.Get<string>("token");
		this.userId = dict.Get<string>("userId");
		this.currency = dict.Get<string>("currency");

		this.locale = dict.Get<string>("locale");

		Dictionary<string, object> transactionDict =
			(Dictionary<string, object>) dict.Get<Dictionary<string, object>>("PaymentTransaction");
		// A nested transaction dictionary is wrapped and parsed by PaymentTransaction's own
		// dictionary constructor; without one, the item carries no transaction.
		if (transactionDict != null)
		{
			this.PaymentTransaction =
				new PaymentTransaction(new DictionaryExtended(transactionDict));
		}
		else
		{
			this.PaymentTransaction = null;
		}

	}

	public override string ToString()
	{
		// Lists every property except ID, with the transaction shown through its own ToString.
		return string.Format ("[AppstoreItem: localizedTitle={0}, localizedDescription={1}, localizedPriceString={2}, currency={3}, locale={4}, price={5}, itemId={6}, productId={7}, productType={8}, consumable={9}, PaymentTransaction={10}, token={11}, userId={12}]", localizedTitle, localizedDescription, localizedPriceString, currency, locale, price, itemId, productId, productType, consumable, PaymentTransaction, token, userId);
	}

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict
			=	new Dictionary<string, object>();
		dict.Add ("_id", this.ID);
		dict.Add ("itemId", this.itemId);
		dict.Add ("productId", this.productId);
		dict.Add ("productType", this.productType);
		dict.Add ("price", this.price);
		dict.Add ("consumable", this.consumable);
		dict.Add ("token", this.token);
		dict.Add ("userId", this.userId);
		dict.Add ("currency", this.currency);
		dict.Add ("locale", this.locale);
		// The "PaymentTransaction" key is present only when a transaction is attached.
		if (this.PaymentTransaction != null)
		{
			dict.Add ("PaymentTransaction", this.PaymentTransaction.ToDict ());
		}
		return dict;
	}
}

[Serializable]
public sealed class PaymentTransaction
{
	public PaymentTransaction()
	{
	}

	/// <summary>
	/// Builds a transaction from a receipt alone, setting the other strings to empty rather than
	/// null and the state to 0.
	/// </summary>
	public PaymentTransaction(string transactionReceipt)
	{
		this.transactionIdentifier = String.Empty;
		this.transactionReceipt = transactionReceipt;
		this.transactionSignature = String.Empty;
		this.transactionDate = String.Empty;
		this.transactionState = 0;
	}

	public PaymentTransaction(DictionaryExtended dict)
	{
		this.transactionIdentifier = dict.Get<string>("transactionIdentifier");
		this.transactionReceipt = dict.Get<string>("transactionReceipt");
		this.transactionSignature = dict.Get<string>("transactionSignature");
		this.transactionDate = dict.Get<string>("transactionDate");
		this.transactionState = dict.Get<int>("transactionState");
	}

	public string transactionIdentifier { get; set; }

	public string transactionReceipt { get; set; }

	public string transactionSignature { get; set; }

	public string transactionDate { get; set; }

	public int transactionState { get; set; }

	/// <summary>
	/// Uses the same key names that the dictionary constructor reads.
	/// </summary>
	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict
			=	new Dictionary<string, object>();
		dict.Add ("transactionIdentifier", this.transactionIdentifier);
		dict.Add ("transactionReceipt", this.transactionReceipt);
		dict.Add ("transactionSignature", this.transactionSignature);
		dict.Add ("transactionDate", this.transactionDate);
		dict.Add ("transactionState", this.transactionState);
		return dict;
	}
}
