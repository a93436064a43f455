using UnityEngine;

/// <summary>
/// This class solve the problem with appearing of offer window while player playing
/// because a special offer may be lounched while level is loading or whatever
/// </summary>
class SpecialOfferRegistry : Common.SingletonMonoBehaviour<SpecialOfferRegistry>
{
	// PlayerPrefs key of the registered special offer
	public const string SPECIAL_OFFER_REGISTRY_KEY_NAME = "RegisteredSpecialOffer";

	// The offer type
	SpecialOfferType offerType = SpecialOfferType.Undefined;

	public void RegisterSpecialOffer(SpecialOfferType _offerType)
	{
		offerType = _offerType;
		// store in registry
		PlayerPrefs.SetInt(SPECIAL_OFFER_REGISTRY_KEY_NAME, (int)offerType);
	}
	
	public bool TryReceiveRegisteredSpecialOffer(out SpecialOfferType _offerTypeOut)
	{
		bool result = false;
		_offerTypeOut = SpecialOfferType.Undefined;

		// Reading consumes the offer: it is cleared in memory and in storage.
		if(offerType != SpecialOfferType.Undefined)
		{
			_offerTypeOut = offerType;
			result = true;
			offerType = SpecialOfferType.Undefined;

			// -1 marks the stored slot as empty, so OnEnable restores Undefined.
			PlayerPrefs.SetInt(SPECIAL_OFFER_REGISTRY_KEY_NAME, -1);
		}

		return result;
	}

	void OnEnable()
	{
		if(PlayerPrefs.HasKey(SPECIAL_OFFER_REGISTRY_KEY_NAME) &&
		   PlayerPrefs.GetInt(SPECIAL_OFFER_REGISTRY_KEY_NAME) != -1)
		{
			int offerTypeNumber = PlayerPrefs.GetInt(SPECIAL_OFFER_REGISTRY_KEY_NAME);
			offerType = (SpecialOfferType)offerTypeNumber;
		}
		else
		{
			offerType = SpecialOfferType.Undefined;
		}
	}

	void OnDisable()
	{
		// Writes the in-memory type; after a read it is Undefined, so the slot stays empty.
		PlayerPrefs.SetInt(SPECIAL_OFFER_REGISTRY_KEY_NAME, (int)offerType);
		PlayerPrefs.Save();
	}
	
	void Start()
	{
	}
	
	void Update()
	{
		
	}
}
