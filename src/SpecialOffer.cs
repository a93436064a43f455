/*
 * Shows one special offer in a window and completes its sale. SetOffer copies the descriptor's
 * texts and builds consumablesOffered from its positive item counts; Init then lays out only those
 * consumables. While enabled, the window listens for purchase success, and each frame it shows the
 * time left from SpecialOfferController, closing itself once that reaches zero. Buy starts the
 * store purchase, and a matching success ends the offer, saves that state, credits the profile and
 * closes the window.
 */
using UnityEngine;
using System.Collections;
using Common.Purchases;

class SpecialOffer : MainWindowScript
{
	public tk2dTextMesh titleText;
	public GameObject mcoinsGo;
	public tk2dSprite mcoinsSprite;
	public tk2dTextMesh goldNumText;
	public tk2dTextMesh mcoinsNumText;
	public tk2dButton buyButton;
	public tk2dTextMesh buyButtonText;
	public tk2dTextMesh timerText;
	public tk2dTextMesh economyPercentText;
	public tk2dTextMesh economyDescriptionText;
	public GameObject consumablesCenter;
	SpecialOfferDescriptor offerDescriptor;
	
	/// <summary>
	/// Maps a bonus type to its offered count and holds only types whose descriptor count is above
	/// zero, so having a key means that type is offered.
	/// </summary>
	System.Collections.Generic.Dictionary<BonusTypes, int> consumablesOffered = new System.Collections.Generic.Dictionary<BonusTypes, int>();
	
	public System.Collections.Generic.List<GameObject> consumableObjects = new System.Collections.Generic.List<GameObject>();
	
	public float economyPercentXOffset = 10.0f;
	public float consumablesDelta = 160;
	public float deltaBeetweenTextAndMCoinsSprite = 10.0f;
	
	bool firstUpdate = true;
		
	internal void SetOffer(SpecialOfferDescriptor _offerDescriptor, double _secondsLeft)
	{
		offerDescriptor = _offerDescriptor;
		// For example, an economyPercent of 30 shows as "30%".
		economyPercentText.text = offerDescriptor.economyPercent.ToString() + "%";
		
		consumablesOffered.Clear();
		if(offerDescriptor.medkits>0)
		{
			// Descriptor fields map to bonus types as follows: medkits to Repair, resurrections to
			// Ressurection, fireworks to Freeze, airstrikes to Meteor.
			consumablesOffered[BonusTypes.Repair] = offerDescriptor.medkits;
		}
		
		if(offerDescriptor.resurrections>0)
		{
			consumablesOffered[BonusTypes.Ressurection] = offerDescriptor.resurrections;
		}
		
		if(offerDescriptor.fireworks>0)
		{
			consumablesOffered[BonusTypes.Freeze] = offerDescriptor.fireworks;
		}
		
		if(offerDescriptor.airstrikes>0)
		{
			consumablesOffered[BonusTypes.Meteor] = offerDescriptor.airstrikes;
		}
		
		mcoinsNumText.text = offerDescriptor.mcoins.ToString();
		goldNumText.text = offerDescriptor.gold.ToString();
		titleText.text = offerDescriptor.title;
		titleText.GetComponent<TranslatableText>().TranslateThis();
	}
	
	void AlignConsumables()
	{
		var alignmentPosition = consumablesCenter.transform.position - new Vector3((consumablesDelta * consumablesOffered.Count - 1) * 0.5f, 0, 0);
		int currentConsumable = 0;
		for(int consumableObjectIndex = 0; consumableObjectIndex < consumableObjects.Count; consumableObjectIndex++)
		{
			var consumableObject = consumableObjects[consumableObjectIndex];
			// По дефолту выключаем
			consumableObject.SetActive(false);
			
			// consumableObjects is indexed by BonusTypes value, so its order must follow the enum;
			// entries with no offer stay inactive.
			var consumableType = (BonusTypes)consumableObjectIndex;
			if(consumablesOffered.ContainsKey(consumableType) && consumablesOffered[consumableType] > 0)
			{
				var valueForBonus = consumablesOffered[consumableType];
				// Shown objects are placed consumablesDelta apart in enum order, the first half a
				// step right of alignmentPosition; with a delta of 160 they sit at +80, +240 and
				// so on.
				var deltaPosition = new Vector3( (currentConsumable * consumablesDelta) + consumablesDelta * 0.5f, 0, 0);
				consumableObject.transform.position = alignmentPosition + deltaPosition;
				consumableObject.transform.FindChild("countLabel").GetComponent<tk2dTextMesh>().text = valueForBonus.ToString();
				
				consumableObject.SetActive(true);
				
				currentConsumable++;
			}
		}
	}
	
	void AlignMCoins()
	{
		var estimatedNumTextTextSize = mcoinsNumText.GetEstimatedMeshBoundsForString(offerDescriptor.mcoins.ToString()).size.x;
		var mcoinsWidth = mcoinsSprite.GetBounds().size.x * 0.5f;
		
		var blockWidth = estimatedNumTextTextSize + mcoinsWidth + deltaBeetweenTextAndMCoinsSprite;
		

		var mcoinsBlockX = blockWidth * 0.5f - mcoinsWidth;
		var numTextPosition = mcoinsNumText.gameObject.transform.position;
		numTextPosition.x = mcoinsSprite.gameObject.transform.position.x - deltaBeetweenTextAndMCoinsSprite;
		mcoinsNumText.gameObject.transform.position = numTextPosition;
		
		var mcoinsGoPosition = mcoinsGo.transform.position;
		mcoinsGoPosition.x = mcoinsBlockX;
		mcoinsGo.transform.position = mcoinsGoPosition;
	}
	
	void AlignPrice()
	{
	}
	
	internal void Init()
	{
		AlignConsumables();
		AlignPrice();
	}
	
	void Awake()
	{
	}
	
	void Start()
	{
		firstUpdate = true;
	}
	
	void OnEnable()
	{
		InnAppSystem.Instance.OnPurchaseSucess += OnPurchased;
	}
	
	void OnDisable()
	{
		// Skips unsubscribing when the store singleton is null or already destroyed.
		if(InnAppSystem.Instance)
			InnAppSystem.Instance.OnPurchaseSucess -= OnPurchased;
	}
	
	void Update()
	{
		if(firstUpdate)
		{
			// Runs once per Start and swaps the %d placeholder for the store price of the offer's
			// package; SetOffer must have set offerDescriptor before the first Update.
			economyDescriptionText.text = economyDescriptionText.text.Replace("%d", InnAppSystem.Instance.GetPrice(offerDescriptor.packageName, false));
			economyDescriptionText.Commit();
			firstUpdate = false;
		}

		var secondsLeft = Common.SingletonMonoBehaviour<SpecialOfferController>.Instance.SecondsLeft;
		if(secondsLeft > 0)
		{
			System.TimeSpan t = System.TimeSpan.FromSeconds(secondsLeft);
			// For 3725 seconds left this shows 01:02:05.
			string answer = string.Format("{0:D2}:{1:D2}:{2:D2}", 
			                          t.Hours, 
			                          t.Minutes, 
			                          t.Seconds);
			timerText.text = answer;
		}
		else
		{
			windowController.Close();
		}
	}
	
	void Buy()
	{
		InnAppSystem.Instance.Purchase(offerDescriptor.packageName);
		StartCoroutine(DisableBuyButtonForSecond());
	}
	
	IEnumerator DisableBuyButtonForSecond()
	{
		// Turning off the collider blocks further taps for one second after a purchase starts.
		buyButton.collider.enabled = false;
		yield return new WaitForSeconds(1.0f);
		buyButton.collider.enabled = true;
	}

	void OnPurchased(Common.Purchases.PurchaseNames name)
	{
		// The success event fires for any package, so only the one matching this offer is handled.
		if(name!= offerDescriptor.packageName)
			return;
		var specialOfferController = Common.SingletonMonoBehaviour<SpecialOfferController>.Instance;
		// The offer is ended before SaveState, so the save includes the ended offer.
		specialOfferController.EndCurrentSpecialOffer();
		specialOfferController.SaveState();
		var profileService = ProfileService.instance;
		if(profileService!=null)
		{
			profileService.commonData.gold += offerDescriptor.mcoins;
			profileService.commonData.stars += offerDescriptor.gold;
			
			if(consumablesOffered.ContainsKey(BonusTypes.Repair))
			{
				profileService.purchasesData.GetBonusItem(BonusTypes.Repair).count += consumablesOffered[BonusTypes.Repair];
			}
			
			if(consumablesOffered.ContainsKey(BonusTypes.Ressurection))
			{
				profileService.purchasesData.GetBonusItem(BonusTypes.Ressurection).count += consumablesOffered[BonusTypes.Ressurection];
			}
			
			if(consumablesOffered.ContainsKey(BonusTypes.Freeze))
			{
				profileService.purchasesData.GetBonusItem(BonusTypes.Freeze).count += consumablesOffered[BonusTypes.Freeze];
			}
			
			if(consumablesOffered.ContainsKey(BonusTypes.Meteor))
			{
				profileService.purchasesData.GetBonusItem(BonusTypes.Meteor).count += consumablesOffered[BonusTypes.Meteor];
			}
		}
		windowController.Close();
	}
}
