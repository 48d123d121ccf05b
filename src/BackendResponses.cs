/// <summary>
/// Plain data holders for backend traffic, each with public fields and a public parameterless
/// constructor, the shape a reflection-based serializer such as the JsonFx used elsewhere needs to
/// build and fill them by field name. ConfigData, LoginResponse, S3CredentialsResponse and
/// GalnovoLiveResponse hold reply data, while MapSocialRequest carries outgoing social identity
/// data.
/// </summary>
public sealed class ConfigData
{
	public int _id;
	
	public string localization_file_name;
	
	public string dlc_base_url;
	
	public int game_state_upload_delta;
	
	public int logs_upload_delta;
	
	public string live_version;
	
	public string cognito_pool_id;
	
	public string languages;
	
	public ConfigData()
	{
	}
}

public sealed class LoginResponse
{
	public string server_identifier;

	public int last_login;
	
	public uint account_type;
	
	public byte language;
	
	public string player_key;

	public string player_token;

	public string session_token;
	
	public string name;
	
	public int level;

	public int exp;
	
	public string social_id;
	
	/// <summary>
	/// Uses the same EvbeDor.TYPE_SOCIAL enum as MapSocialRequest, so a login reply and a mapping
	/// request describe the social account alike.
	/// </summary>
	public EvbeDor.TYPE_SOCIAL social_type;
	
	public int primary_currency;

	public int vip_rank;

	public uint seq_spending_transaction;

	public int primary_currency_free;
	
	public int primary_currency_purchased;

	public int erc;

	public int erl;

	public double nrt;

	public int reset_data;
	
	public LoginResponse()
	{
	}
}

public sealed class MapSocialRequest
{
	public string name;
	
	public string social_id;
	
	public EvbeDor.TYPE_SOCIAL social_type;
	
	public MapSocialRequest()
	{
	}
}

/// <summary>
/// The session_token is returned alongside the access and secret keys and is kept with them.
/// </summary>
public sealed class S3CredentialsResponse
{
	public string access_key;
	
	public string secret_key;
	
	public string session_token;
	
	public string region;
	
	public string bucket_name;
	
	public string save_path;
	
	public long expire_time;
	
	public S3CredentialsResponse()
	{
	}
}

public sealed class GalnovoLiveResponse
{
	public string status;
	
	public string info;
	
	public int status_no;
	
	public string token;
	
	public string game_user_id;
	
	public GalnovoLiveResponse()
	{
	}
}
