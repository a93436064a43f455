/*
 * Serializable record of a pending special offer, holding a seconds value and the bonus tier it
 * grants.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;

public enum SpecialOfferTypes {
	Bonus30,
	Bonus50,
	Bonus80,
	Bonus100
}

[Serializable]
[DataContract]
public class SpecialOfferData {
	
	[DataMember]
	public float seconds;
	
	[DataMember]
	public SpecialOfferTypes bonusType;

	public SpecialOfferData() {

	}
}
