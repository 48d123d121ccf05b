/*
 * Builds the common parameters sent with backend requests. The constructor captures device,
 * version and language values once, and toDictionary turns them into a fresh dictionary per
 * request, adding the player and server fields only when they are set. SetClientValues copies only
 * the client-side values from another instance.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class GB_DEFAULT
{
	private double client_time;

	private string device_token;

	public byte device_type;

	public byte language;

	public string player_key;

	public string server_identifier;

	public string publisher_id;

	public string account_type;

	public string client_version;

	public GB_DEFAULT()
	{
		this.device_token = SystemInfo.deviceUniqueIdentifier;
		// The device type is fixed at 2 for every instance.
		this.device_type = 2;
		client_version	= UtilityBinding.getBundleVersion();
		//Extract lang from player prefs
		this.language = (byte)PlayerPrefs.GetInt(GameConstant.KEY_LANGUAGE, 0);
	}

	public Dictionary<string, object> toDictionary(bool config)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("device_type", this.device_type);
		dict.Add("language", this.language);
		dict.Add("device_token", this.device_token);
		// The timestamp is taken anew on each call, so every request dictionary carries its own
		// send time.
		dict.Add("client_time", EvbeDor.EvbeDorUtilities.CurrentTimeStamp());
		dict.Add("publisher_id", this.publisher_id);
		dict.Add("account_type", this.account_type);
		dict.Add("client_version", this.client_version);
		// The session token is looked up by player key, so it is only sent together with a player
		// key.
		if(this.player_key != null)
		{
			dict.Add ("player_key", this.player_key);
			dict.Add ("session_token", UtilityBinding.getSessionToken(this.player_key));
		}
		if(this.server_identifier != null)
		{
			dict.Add ("server_identifier", this.server_identifier);
		}
		if(config)
		{
			// The config flag is sent as the string "1" and omitted entirely when false.
			dict.Add ("game_configs", "1");
		}
		return dict;
	}

	/// <summary>
	/// Player key, server identifier and account type are left unchanged.
	/// </summary>
	public void SetClientValues(GB_DEFAULT gbDefault)
	{
		this.device_token = gbDefault.device_token;
		this.device_type = gbDefault.device_type;
		this.publisher_id = gbDefault.publisher_id;
		this.client_version = gbDefault.client_version;
		this.language = gbDefault.language;
	}
}
