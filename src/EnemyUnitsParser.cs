/*
 * Builds enemy unit descriptors from an XML resource. Read loads the text asset, takes the first
 * "units" element and creates one EnemyUnitDescriptor for each non-comment child, whose element
 * name must be an EnemyType member. Attributes are matched by name, and "cannons" and
 * "troop_carrier" child elements fill nested descriptors. A missing asset returns null, while bad
 * enum names or bad integers throw and stop the whole read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

internal class EnemyUnitsParser
{
		public static List<EnemyUnitDescriptor> Read(WorldTypes worldType)
		{
				TextAsset textAsset = Resources.Load(EnemyUnitsParser.GetPathByWorld(worldType)) as TextAsset;
				if (textAsset == null)
						return null;
				string xmlString = new StringReader(textAsset.text).ReadToEnd();
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(xmlString);
				// Only index 0 is used, so any later "units" elements are ignored.
				XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("units");
				List<EnemyUnitDescriptor> list = new List<EnemyUnitDescriptor>();
				foreach (XmlNode unitNode in elementsByTagName[0].ChildNodes) {
						if (unitNode.NodeType != XmlNodeType.Comment) {
								EnemyUnitDescriptor enemyUnitDescriptor = new EnemyUnitDescriptor();
								// Enum.Parse is case-sensitive here and throws on a name that is
								// not an EnemyType member.
								EnemyType enemyType = (EnemyType)System.Enum.Parse(typeof(EnemyType), unitNode.Name);
								enemyUnitDescriptor.type = enemyType;
								// Each recognized case ends with continue, which moves on to the
								// next attribute; an unknown name falls out of the switch to
								// Debug.Log and is otherwise ignored.
								foreach (XmlAttribute attribute in unitNode.Attributes) {
										string attributeName = attribute.Name;
										if (attributeName != null) {
												switch (attributeName) {
												case "health":
														enemyUnitDescriptor.health = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "health_delta":
														string[] healthDeltaParts = attribute.Value.Split(' ');
														// Expects two space-separated numbers, so "10 20"
														// gives {10, 20}. Fewer than two parts throws
														// IndexOutOfRangeException, and extra parts are
														// ignored.
														enemyUnitDescriptor.healthDelta = new float[2]{ Assets.Scripts.Common.NumbersParser.ParseFloat(healthDeltaParts[0], 0.0f), Assets.Scripts.Common.NumbersParser.ParseFloat(healthDeltaParts[1], 0.0f) };
														continue;
												case "icon_sprite_name":
														enemyUnitDescriptor.iconName = attribute.Value;
														continue;
												case "kind":
														// Uses int.Parse, so non-integer text throws here.
														enemyUnitDescriptor.kind = int.Parse(attribute.Value);
														continue;
												case "money":
														enemyUnitDescriptor.money = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "self_radius":
														enemyUnitDescriptor.selfRadius = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "bonus_chance":
														enemyUnitDescriptor.bonusChance = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "shoot_period":
														enemyUnitDescriptor.shootPeriod = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "speed":
														enemyUnitDescriptor.speed = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "damage_to_base":
														enemyUnitDescriptor.damageToBase = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "time_stop_before_shoot":
														enemyUnitDescriptor.timeStopBeforeShoot = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "track_delta":
														enemyUnitDescriptor.trackDelta = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "body_disapear_time":
														enemyUnitDescriptor.bodyDisapearTime = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												case "body_disapear_alpha_time":
														enemyUnitDescriptor.bodyDisapearAlphaTime = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
														continue;
												}
										}
										Debug.Log(attribute.Name);
								}
								// Recognized child elements are "base", which is accepted and
								// skipped, "cannons" and "troop_carrier"; any other name is
								// logged.
								foreach (XmlNode childNode in unitNode.ChildNodes) {
										if (childNode.NodeType != XmlNodeType.Comment) {
												string nodeName = childNode.Name;
												if (nodeName != null) {
														switch (nodeName) {
														case "base":
																continue;
														case "cannons":
																foreach (XmlNode cannonNode in childNode.ChildNodes) {
																		// Inside "cannons" only elements named "cannon"
																		// become descriptors; other element names are
																		// skipped without logging.
																		if (cannonNode.NodeType != XmlNodeType.Comment && cannonNode.Name == "cannon") {
																				EnemyCannonDescriptor enemyCannonDescriptor = new EnemyCannonDescriptor();
																				foreach (XmlAttribute attribute in cannonNode.Attributes) {
																						string attributeName = attribute.Name;
																						if (attributeName != null) {
																								switch (attributeName) {
																								case "attack_radius":
																										enemyCannonDescriptor.attackRadius = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																										continue;
																								case "attack_speed":
																										enemyCannonDescriptor.attackSpeed = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																										continue;
																								case "rotation_speed":
																										enemyCannonDescriptor.rotationSpeed = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																										continue;
																								case "bullet_sprite_name":
																										enemyCannonDescriptor.bulletName = attribute.Value;
																										continue;
																								case "bullet_power":
																										enemyCannonDescriptor.bulletPower = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																										continue;
																								case "bullet_range":
																										enemyCannonDescriptor.bulletRange = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																										continue;
																								case "bullet_speed":
																										enemyCannonDescriptor.bulletSpeed = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																										continue;
																								}
																						}
																						Debug.Log(attribute.Name);
																				}
																				// Attributes absent from the cannon element keep the
																				// EnemyCannonDescriptor defaults.
																				enemyUnitDescriptor.cannons.Add(enemyCannonDescriptor);
																		}
																}
																continue;
														case "troop_carrier":
																EnemyTroopCarrierDescriptor carrierDescriptor = new EnemyTroopCarrierDescriptor();
																foreach (XmlAttribute attribute in childNode.Attributes) {
																		string attributeName = attribute.Name;
																		if (attributeName != null) {
																				switch (attributeName) {
																				case "contain_id":
																						// contain_id must name an EnemyType member, or
																						// Enum.Parse throws.
																						carrierDescriptor.type = (EnemyType)System.Enum.Parse(typeof(EnemyType), attribute.Value);
																						continue;
																				case "count":
																						carrierDescriptor.count = int.Parse(attribute.Value);
																						continue;
																				case "delta_time":
																						carrierDescriptor.deltaTime = Assets.Scripts.Common.NumbersParser.ParseFloat(attribute.Value, 0.0f);
																						continue;
																				}
																		}
																		Debug.Log(attribute.Name);
																}
																// A later troop_carrier element overwrites an
																// earlier one, since the field holds a single
																// descriptor.
																enemyUnitDescriptor.troopCarrier = carrierDescriptor;
																continue;
														}
												}
												Debug.Log(childNode.Name);
										}
								}
								list.Add(enemyUnitDescriptor);
						}
				}
				return list;
		}

		/// <summary>
		/// Returns the same path whatever world type is passed.
		/// </summary>
		private static string GetPathByWorld(WorldTypes worldType)
		{
				return "XML/Missions/units_world_01";
		}
}
