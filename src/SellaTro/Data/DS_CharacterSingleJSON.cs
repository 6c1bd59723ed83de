/*
 * Describes one character's full saved record as a tree of serializable classes reached through a
 * single CharacterSingleData field, alongside a data header. DS_CharacterDetailData extends the
 * base DS_CharacterData with appearance, abilities, skills, magic, storage, traits, quests, notes
 * and other lists, and creates each of those lists empty. Several classes keep fractional values
 * as public floats marked NonSerialized and mirror them into private serialized ints scaled by
 * 1000. Unity's serialization callbacks convert between the two on save and load. Some classes
 * offer clone methods that copy scalar fields into new objects, while certain nested lists or
 * objects stay shared with the source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//-------------------------------------------------------
namespace SellaTro.Data
{
	//---------------------------------------------------
	[Serializable]
	public class DS_CharacterSingleJSON : I_JSONable
	{
		/// <summary>
		/// Declared without an initializer, so a newly constructed object holds null here; its type
		/// is the detailed subclass, not the base DS_CharacterData.
		/// </summary>
		public DS_CharacterDetailData CharacterSingleData;


		/// <summary>
		/// The body is empty, so calling it leaves every field as it was.
		/// </summary>
		public void RebuildLookup()
		{
		}

		public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();


		//--- Data Objects --------------------------------

		[Serializable]
		public class DS_CharacterData
		{
			public    string CharacterName;
			public    string CharacterID;
			public    int DisplayOrder;
			public    int ExperienceAward;
			public    bool Archived;
			public    bool IsDead;
			public    bool IsUnconscious;
			public    bool IsStable;
			public    bool IsCanBePlayableCharacter;
			public    bool IsPreRolledOnlyCharacter;
			public    bool IsActive;
			/// <summary>
			/// OwnerCharacterID, ShapesRevertCharacterID and CurrentShapeCharacterID hold character
			/// ID strings; CloneData keeps them only when the clone keeps the same ID.
			/// </summary>
			public    string OwnerCharacterID;
			public    string ShapesRevertCharacterID;
			public    string CurrentShapeCharacterID;
			/// <summary>
			/// Builds a new base DS_CharacterData with the given ID and name and the source's
			/// remaining scalar fields. It returns the base type even when called on a
			/// DS_CharacterDetailData, so no detail lists, appearance or stats are carried over.
			/// DataItem is not assigned, so the clone gets the fresh BC_DataItemJSON from its
			/// initializer.
			/// </summary>
			public    DS_CharacterSingleJSON.DS_CharacterData CloneData(string _NewCharacterID, string _NewCharacterName)
			{
				// This is an ordinal compare that ignores case. Cloning "Hero01" as "HERO01"
				// counts as matching and keeps the three linked IDs, while "Hero02" blanks them.
				// _NewCharacterID must not be null because Equals is called on it; a null
				// CharacterID simply gives false.
				var _bMatching = _NewCharacterID.Equals(CharacterID, StringComparison.OrdinalIgnoreCase);


				DS_CharacterSingleJSON.DS_CharacterData _ReturnClone = new DS_CharacterSingleJSON.DS_CharacterData();
				_ReturnClone.CharacterID = _NewCharacterID;
				_ReturnClone.CharacterName = _NewCharacterName;
				_ReturnClone.DisplayOrder = DisplayOrder;
				_ReturnClone.ExperienceAward = ExperienceAward;
				_ReturnClone.Archived = Archived;
				_ReturnClone.IsDead = IsDead;
				_ReturnClone.IsUnconscious = IsUnconscious;
				_ReturnClone.IsStable = IsStable;
				_ReturnClone.IsCanBePlayableCharacter = IsCanBePlayableCharacter;
				_ReturnClone.IsPreRolledOnlyCharacter = IsPreRolledOnlyCharacter;
				// DS_PersonalData is a class, so the clone and the source share one
				// PersonalDetails object and edits through either show in both.
				_ReturnClone.PersonalDetails = PersonalDetails;
				_ReturnClone.PlayingCharacterType = PlayingCharacterType;
				_ReturnClone.LinkSpellSlots = LinkSpellSlots;
				_ReturnClone.IsActive = IsActive;
				// Links are kept only when the ID is unchanged apart from letter case; otherwise
				// the three fields become empty strings, not null.
				if (_bMatching)
				{
					_ReturnClone.OwnerCharacterID = OwnerCharacterID;
					_ReturnClone.ShapesRevertCharacterID = ShapesRevertCharacterID;
					_ReturnClone.CurrentShapeCharacterID = CurrentShapeCharacterID;
				}
				else
				{
					_ReturnClone.OwnerCharacterID = "";
					_ReturnClone.ShapesRevertCharacterID = "";
					_ReturnClone.CurrentShapeCharacterID = "";
				}

				return _ReturnClone;
			}
			/// <summary>
			/// Each new record gets its own empty DS_PersonalData; CloneData replaces it with the
			/// source's shared instance.
			/// </summary>
			public    DS_CharacterSingleJSON.DS_PersonalData PersonalDetails = new DS_CharacterSingleJSON.DS_PersonalData();
			/// <summary>
			/// New records default to the Character type until deserialized data or code sets
			/// another.
			/// </summary>
			public    CS_GlobalCollections.ENUM_PlayingCharacterType PlayingCharacterType = CS_GlobalCollections.ENUM_PlayingCharacterType.Character;
			/// <summary>
			/// Defaults to true for new records; CloneData copies the source's value.
			/// </summary>
			public    bool LinkSpellSlots = true;
			public    BC_DataItemJSON DataItem = new BC_DataItemJSON();						// DataItem

		}	// DS_CharacterData


			//--- Sub-Objects ---------------------------------

		[Serializable]
		public class DS_CharacterDetailData : DS_CharacterSingleJSON.DS_CharacterData
		{
			/// <summary>
			/// The detail subclass adds nested objects and lists, each created empty at
			/// construction, so code can add to them on a new record without a null check.
			/// </summary>
			public    DS_CharacterSingleJSON.DS_AppearanceData Appearance = new DS_CharacterSingleJSON.DS_AppearanceData();		// AppearanceData
			public    List<DS_AbilitiesData> AbilityData = new List<DS_AbilitiesData>();
			public    DS_CharacterSingleJSON.DS_HitStatData HitStats = new DS_CharacterSingleJSON.DS_HitStatData();
			/// <summary>
			/// Uses the same stack-entry type as the spell, equipment and enhancement entries
			/// below.
			/// </summary>
			public    List<CS_StackingModule.DS_StackData> StackData = new List<CS_StackingModule.DS_StackData>();
			public    DS_CharacterSingleJSON.DS_CombatStatData CombatStats = new DS_CharacterSingleJSON.DS_CombatStatData();
			public    List<DS_CustomTrackers> CustomTrackerData = new List<DS_CustomTrackers>();
			public    List<DS_SkillsData> SkillData = new List<DS_SkillsData>();
			/// <summary>
			/// MagicData and MagicAdditionalData hold the same entry type in two separate lists.
			/// </summary>
			public    List<DS_MagicData> MagicData = new List<DS_MagicData>();
			public    List<DS_MagicData> MagicAdditionalData = new List<DS_MagicData>();
			public 	  List<DS_StorageData> Storage = new List<DS_StorageData>();
			public 	  List<DS_EnhancementData> RaceTraitData = new List<DS_EnhancementData>();
			public    List<DS_EnhancementData> SubRaceTraitData = new List<DS_EnhancementData>();
			/// <summary>
			/// Each DS_ClassEnhancementData wraps its own list of DS_EnhancementData, giving a list
			/// of lists, while race, sub-race and additional traits are flat lists of that same
			/// entry type.
			/// </summary>
			public 	  List<DS_ClassEnhancementData> ClassFeatures = new List<DS_ClassEnhancementData>();
			public 	  List<DS_EnhancementData> AdditionalFeatsAndTraitData = new List<DS_EnhancementData>();
			public    List<DS_SubSystemData> SubSystems = new List<DS_SubSystemData>();
			public    List<DS_QuestData> QuestData = new List<DS_QuestData>();
			public    List<DS_NoteData> NoteData = new List<DS_NoteData>();
			/// <summary>
			/// Starts at 1 and has the same uint type as UniqueID on quest and note entries.
			/// </summary>
			public 	  uint NextUniqueID = 1;
			public    string QuickRoll1;
			public    string QuickRoll2;
			public    List<string> LearnedEquipment = new List<string>();
			/// <summary>
			/// Shown as a one-to-ten line text box in the Unity inspector.
			/// </summary>
			[TextArea(minLines: 1, maxLines: 10)]
			public    string ShapeActionScript;
		}	// DS_CharacterDetailData


		/// <summary>
		/// Profile text and lists for a character; every list except ClassStats is created empty,
		/// so ClassStats alone is null on a new object.
		/// </summary>
		[Serializable]
		public class DS_PersonalData
		{
			public    List<DS_CharacterSingleJSON.DS_ClassesData> ClassStats;
			public    string Gender;
			public    string Race;
			public    string SubRace;
			public    string Alignment;
			public    string RoleplayNotes;
			public    int Experience;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string PersonalityTraits;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Ideals;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Bonds;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Flaws;
			public    List<string> SubClasses = new List<string>();
			public    List<string> Schools = new List<string>();
			/// <summary>
			/// Uses this class's own nested DS_BackgroundData, which holds only a name and
			/// description, not the DS_BackgroundsJSON entry of the same name.
			/// </summary>
			public    DS_CharacterSingleJSON.DS_BackgroundData BackgroundData = new DS_CharacterSingleJSON.DS_BackgroundData();
			public    List<DS_CharacterSingleJSON.DS_LanguagesLearnt> LanguagesLearntData = new List<DS_CharacterSingleJSON.DS_LanguagesLearnt>();
			public    List<string> ProficiencyData = new List<string>();
			public    List<DS_CharacterSingleJSON.DS_OrganisationsData> Organisations = new List<DS_CharacterSingleJSON.DS_OrganisationsData>();
		}


		/// <summary>
		/// Each of five language skills is kept twice: once as a public float for code to read and
		/// write, which Unity's serializer skips, and once as a private int that Unity writes and
		/// reads. The callbacks below move values between each pair.
		/// </summary>
		[Serializable]
		public class DS_LanguagesLearnt : ISerializationCallbackReceiver
		{
			public    string Name;
			[NonSerialized]
			public    float Reading_Int;												// PercentageModule
			[SerializeField]
			private int Reading;															// PercentageModule
			[NonSerialized]
			public    float Writing_Int;														// PercentageModule
			[SerializeField]
			private int Writing;															// PercentageModule
			[NonSerialized]
			public    float Speaking_Int;														// PercentageModule
			[SerializeField]
			private int Speaking;															// PercentageModule
			[NonSerialized]
			public    float Listening_Int;														// PercentageModule
			[SerializeField]
			private int Listening;															// PercentageModule
			[NonSerialized]
			public    float Sign_Int;															// PercentageModule
			[SerializeField]
			private int Sign;																// PercentageModule
			
			/// <summary>
			/// Runs after Unity fills the private ints; dividing by 1000 restores up to three
			/// decimal places, so a stored 45500 becomes 45.5f.
			/// </summary>
			public void OnAfterDeserialize()													// Converts the Serialized "Int" value into 0.00-0100.0 float (Readonly)
			{
				Reading_Int = Reading / 1000.0f;
				Writing_Int = Writing / 1000.0f;
				Speaking_Int = Speaking / 1000.0f;
				Listening_Int = Listening / 1000.0f;
				Sign_Int = Sign / 1000.0f;
			}


			/// <summary>
			/// Runs before Unity writes the object out. Multiplying by 1000 and rounding with
			/// Convert.ToInt32 keeps three decimal places: 12.3456f gives 12345.6, which is stored
			/// as 12346 and reads back as 12.346f. Exact halves round to the even integer. A scaled
			/// value outside the int range makes Convert throw OverflowException.
			/// </summary>
			public void OnBeforeSerialize()														// Converts the 0.00 - 100.0 float into the Serialized "Int" value
			{
				Reading = System.Convert.ToInt32(Reading_Int * 1000.0f);
				Writing = System.Convert.ToInt32(Writing_Int * 1000.0f);
				Speaking = System.Convert.ToInt32(Speaking_Int * 1000.0f);
				Listening = System.Convert.ToInt32(Listening_Int * 1000.0f);
				Sign = System.Convert.ToInt32(Sign_Int * 1000.0f);
			}
		}


		[Serializable]
		public class DS_AbilitiesData : ICloneable
		{
			public    string Abbr;				                                            	// MainManager/Button
			public    int Value;				                                            	// MainManager/InputField
			public    bool IsProficient;		                                            	// MainManager/Toggle


			//=== CONSTRUCTORS =================================

			public          DS_AbilitiesData                                            ()
			{
			}
			public          DS_AbilitiesData                                            (string _Abbr, int _Value, bool _IsProficient)
			{
				Abbr = _Abbr;
				Value = _Value;
				IsProficient = _IsProficient;
			}
            /// <summary>
            /// Copies the three fields into a new object. Each field is a string or a value type,
            /// so the copy holds no mutable state shared with the source. It returns object, so
            /// callers cast the result back to DS_AbilitiesData.
            /// </summary>
            public object Clone()
            {
				return new DS_CharacterSingleJSON.DS_AbilitiesData(this.Abbr, this.Value, this.IsProficient);
            }
        }


		/// <summary>
		/// Has the same Abbr, Value and IsProficient fields as DS_AbilitiesData plus a name and
		/// description, but no constructor or Clone.
		/// </summary>
		[Serializable]
		public class DS_CustomTrackers
		{
			public    string Name;
			public    string Abbr;				                                            	// MainManager/Button
			public    int Value;				                                            	// MainManager/InputField
			public    bool IsProficient;		                                            	// MainManager/Toggle
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Description;
		}


		[Serializable]
		public class DS_BackgroundData
		{
			public    string Name;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Description;
		}


		[Serializable]
		public class DS_ClassesData
		{
			public    string Name;
			public    int Level;
			public    int HitDiceLeft;
			public    int HitDiceMax;
			/// <summary>
			/// Stored as plain text; new entries start at "d6".
			/// </summary>
			public    string HitDice = "d6";
        }


		[Serializable]
		public class DS_OrganisationsData
		{
			public    string Name;
			public    string Rank;
			public    string Title;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Notes;
			public    CS_GlobalCollections.ENUM_Allegiance Allegiance = CS_GlobalCollections.ENUM_Allegiance.None;
		}


		/// <summary>
		/// Height is split into whole feet and inches; only Weight uses the float and int pair, so
		/// it alone goes through the callbacks.
		/// </summary>
		[Serializable]
		public class DS_AppearanceData : ISerializationCallbackReceiver
		{
			public    int Age;
			public    string Size;
			public    int HeightFeet;
			public    int HeightInches;
			[NonSerialized]
			public    float Weight_Int;														// PercentageModule
			[SerializeField]
			private int Weight;																// PercentageModule
			public    string Eyes;
			public    string Skin;
			public    string Hair;

			/// <summary>
			/// Example: a stored Weight of 150250 reads back as 150.25f.
			/// </summary>
			public void OnAfterDeserialize()													// Converts the Serialized "Int" value into 0.00-0100.0 float (Readonly)
			{
				Weight_Int = Weight / 1000.0f;
			}
			/// <summary>
			/// Rounds to the nearest thousandth: 150.2504f is stored as 150250.
			/// </summary>
			public void OnBeforeSerialize()														// Converts the 0.00 - 100.0 float into the Serialized "Int" value
			{
				Weight = System.Convert.ToInt32(Weight_Int * 1000.0f);
			}
		}	// DS_AppearanceData


		/// <summary>
		/// Pairs a float advancement with a serialized int in the same way as the language class.
		/// </summary>
		[Serializable]
		public class DS_SkillsData : ISerializationCallbackReceiver, ICloneable
		{
			public    string Name;
			public    int Value;				                                            	// MainManager/InputField
			[NonSerialized]
			public    float Advancement_Int;												// PercentageModule
			[SerializeField]
			private int Advancement;															// PercentageModule
			public    bool IsProficient;		                                            	// MainManager/Toggle
			public    bool IsDisadvantage;
			public    bool IsAdvantage;


			/// <summary>
			/// Sets only the float Advancement_Int; the private int stays 0 until OnBeforeSerialize
			/// runs.
			/// </summary>
			public       DS_SkillsData                                                  (string _Name, int _Value, float _Advancement_Int, bool _IsProficient, bool _IsDisadvantage, bool _IsAdvantage)
			{
				Name = _Name;
				Value = _Value;
				Advancement_Int = _Advancement_Int;
				IsProficient = _IsProficient;
				IsDisadvantage = _IsDisadvantage;
				IsAdvantage = _IsAdvantage;
			}
			/// <summary>
			/// Lets code create an instance with no arguments, which the six-argument constructor
			/// alone would not allow in C#.
			/// </summary>
			public          DS_SkillsData                                               ()	
			{}
			/// <summary>
			/// Example: a stored 2500 becomes 2.5f.
			/// </summary>
			public void OnAfterDeserialize()													// Converts the Serialized "Int" value into 0.00-0100.0 float (Readonly)
			{
				Advancement_Int = Advancement / 1000.0f;
			}
			/// <summary>
			/// Rounds the same way as the other OnBeforeSerialize methods.
			/// </summary>
			public void OnBeforeSerialize()														// Converts the 0.00 - 100.0 float into the Serialized "Int" value
			{
				Advancement = System.Convert.ToInt32(Advancement_Int * 1000.0f);
			}


			/// <summary>
			/// Passes Advancement_Int, not the private int, so the clone's serialized Advancement
			/// stays 0 until its own OnBeforeSerialize runs; the float values match immediately.
			/// </summary>
			public object Clone()
			{
				return new DS_CharacterSingleJSON.DS_SkillsData(this.Name, this.Value, this.Advancement_Int, this.IsProficient, this.IsDisadvantage, this.IsAdvantage);
			}
		}


		[Serializable]
		public class DS_HitStatData
		{
			public    int HitPointsLeft;
			public    int HitPointsMax;
			public    int DeathSaveFailure;
			public    int DeathSaveSuccess;
		}


		[Serializable]
		public class DS_CombatStatData
		{
			public    int ArmourClass;
			public    int Initiative;
			public    int PassivePerception;
			public    int ProficiencyBonus;
			/// <summary>
			/// Each DS_SpeedData pairs a Lookup string with a speed value, so one list can hold
			/// several speeds.
			/// </summary>
			public    List<DS_CharacterSingleJSON.DS_SpeedData> SpeedData = new List<DS_CharacterSingleJSON.DS_SpeedData>();
		}


		[Serializable]
		public class DS_SpeedData
		{
			public    string Lookup;
			public    int Speed;
		}


		/// <summary>
		/// Holds a list of per-level slot entries plus a global slot pool, with two flags that
		/// default to false.
		/// </summary>
		[Serializable]
		public class DS_MagicData
		{
			public    string Ability;
			public    List<DS_CharacterSingleJSON.DS_MagicSlotData> SpellsForLevel = new List<DS_CharacterSingleJSON.DS_MagicSlotData>();
			public    int SaveDC;
			public    int AttackBonus;
			public    int GlobalSpellSlots;
			public    int GlobalSpellSlotsMax;
			public    int GlobalSpellLevel;
			//
			public    bool UsesMagic = false;
			public    bool UsesGlobalSlots = false;
		}


		/// <summary>
		/// Holds the slot counts for one spell level and the spells listed at that level.
		/// </summary>
		[Serializable]
		public class DS_MagicSlotData
		{
			public    int SpellLevel;
			public    int SpellSlots;
			public    int SpellSlotsMax;
			public    int SpellMaxKnown;
			public    int SpellMaxPrepared;
			public    List<DS_CharacterSingleJSON.DS_MagicSlotSpellData> SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
		}


		[Serializable]
		public class DS_MagicSlotSpellData
		{
			public    string Name;
			public    bool IsCantrip;
			public    bool IsAlwaysPrepared;
			public    bool IsPrepared;
			/// <summary>
			/// Unlike skills and languages, this Advancement is a plain serialized int with no
			/// float pair or scaling.
			/// </summary>
			public    int Advancement;
			public 	  List<CS_StackingModule.DS_StackData> SpellStackData = new List<CS_StackingModule.DS_StackData>();
		}


		/// <summary>
		/// StorageType defaults to Self; MaxLoad uses the same int pair scaled by 1000 as the other
		/// percentage-module fields.
		/// </summary>
		[Serializable]
		public class DS_StorageData : ISerializationCallbackReceiver
		{
			public    string StorageName;
			public    CS_GlobalCollections.ENUM_StorageType StorageType = CS_GlobalCollections.ENUM_StorageType.Self;
			[NonSerialized]
			public    float MaxLoad_Int;													// PercentageModule
			[SerializeField]
			private int MaxLoad;																// PercentageModule
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Description;
			public    List<DS_CharacterSingleJSON.DS_StorageItemData> StorageItems = new List<DS_CharacterSingleJSON.DS_StorageItemData>();

			/// <summary>
			/// Example: a stored 75000 gives 75f.
			/// </summary>
			public void OnAfterDeserialize()													// Converts the Serialized "Int" value into 0.00-0100.0 float (Readonly)
			{
				MaxLoad_Int = MaxLoad / 1000.0f;
			}
			public void OnBeforeSerialize()														// Converts the 0.00 - 100.0 float into the Serialized "Int" value
			{
				MaxLoad = System.Convert.ToInt32(MaxLoad_Int * 1000.0f);
			}
		}


		[Serializable]
		public class DS_StorageItemData
		{
			public    string Name;
			public    string LookupName;                                                     // _ModuleData
			public    List<DS_CharacterSingleJSON.DS_StorageItemActionData> ActionData = new List<DS_CharacterSingleJSON.DS_StorageItemActionData>();
			public    int SpecialIndex = -1;                                                 // -1 = Not a special item
			public    bool IsKnown;
			public    bool IsEquiped;
			public    bool IsAttuned;
			public    bool IsCostKnown;
			public    int Qty;
			public    int GlobalChargesLeft;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string Notes;
			public 	  List<CS_StackingModule.DS_StackData> EquipStackData = new List<CS_StackingModule.DS_StackData>();

			
			/// <summary>
			/// Returns a partly shallow copy. ActionData is the same list object, so adding or
			/// changing an action on the clone affects the source. EquipStackData is a new empty
			/// list, so the source's stack entries are not carried over. Notes and the scalar
			/// fields are copied by value.
			/// </summary>
			public DS_CharacterSingleJSON.DS_StorageItemData Clone()
			{
				DS_CharacterSingleJSON.DS_StorageItemData _ReturnClone = new DS_CharacterSingleJSON.DS_StorageItemData()
				{
					Name		= this.Name,
					LookupName	= this.LookupName,
					ActionData	= this.ActionData,
					IsKnown		= this.IsKnown,
					IsEquiped	= this.IsEquiped,
					IsAttuned	= this.IsAttuned,
					IsCostKnown	= this.IsCostKnown,
					Qty			= this.Qty,
					GlobalChargesLeft = this.GlobalChargesLeft,
					Notes		= this.Notes,
					SpecialIndex = this.SpecialIndex,
					EquipStackData = new List<CS_StackingModule.DS_StackData>(),
				};
				return _ReturnClone;
			}
		}


		[Serializable]
		public class DS_StorageItemActionData
		{
			public CS_GlobalCollections.ENUM_ShowActionMode ShowActionMode;
			public    int ChargesLeft;
		}


		/// <summary>
		/// A wrapper holding one list of enhancement entries, used as the element type of
		/// ClassFeatures.
		/// </summary>
		[Serializable]
		public class DS_ClassEnhancementData
		{
			public    List<DS_CharacterSingleJSON.DS_EnhancementData> ClassFeatureData = new List<DS_CharacterSingleJSON.DS_EnhancementData>();
		}


		/// <summary>
		/// UsesReset, AutoUseTime and Range are free-form strings; for new entries IsPassive
		/// defaults to true and AddAction to false.
		/// </summary>
		[Serializable]
		public class DS_EnhancementData
		{
			public    string Name;
			public    int UsesMax;
			public    int UsesLeft;
			public    string UsesReset;
			public    string AutoUseTime;
			public 	  string Range;
			public    bool IsPassive = true;
			public    int Advancement;
			public    bool AddAction = false;
			public 	  List<CS_StackingModule.DS_StackData> EnhanceStackData = new List<CS_StackingModule.DS_StackData>();
		}
	
		/// <summary>
		/// The base for quest and note entries, giving each a uint UniqueID, a string GMUniqueID
		/// and an archive flag.
		/// </summary>
		[Serializable]
		public class DS_ViewableCharacterData
		{
			public    uint UniqueID;
			public    string GMUniqueID;
			public    bool IsArchived;
		}

		/// <summary>
		/// FromGM is typed as ENUM_QuestType and defaults to None, like Status; Expiry is a plain
		/// string.
		/// </summary>
		[Serializable]
		public class DS_QuestData : DS_CharacterSingleJSON.DS_ViewableCharacterData
		{
			public    string Name;
			public    string Who;
			public    string Where;
			public    CS_GlobalCollections.ENUM_QuestType FromGM = CS_GlobalCollections.ENUM_QuestType.None;
			public    string Expiry;
			public    CS_GlobalCollections.ENUM_QuestStatusType Status = CS_GlobalCollections.ENUM_QuestStatusType.None;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string UserNotes;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string DMNotes;
		}
		
		/// <summary>
		/// Adds reward costs and named item rewards with quantities to a quest entry; the detail
		/// record's QuestData list is typed to the base DS_QuestData.
		/// </summary>
		[Serializable]
		public class DS_QuestDataGM : DS_CharacterSingleJSON.DS_QuestData
		{
			public    List<CS_Cost> Reward = new List<CS_Cost>();
			public    List<DS_CharacterSingleJSON.DS_QuestRewardData> RewardItem = new List<DS_CharacterSingleJSON.DS_QuestRewardData>();
		}

		[Serializable]
		public class DS_QuestRewardData
		{
			public    string Name;
			public    int Qty;
		}

		[Serializable]
		public class DS_NoteData : DS_CharacterSingleJSON.DS_ViewableCharacterData
		{
			public    string Name;
			public    CS_GlobalCollections.ENUM_NoteType NoteType = CS_GlobalCollections.ENUM_NoteType.None;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string DMNotes;
			[TextArea (minLines: 1, maxLines: 10)]  											// UnityEngine/Unity multi-line text field
			public    string UserNotes;
		}

		/// <summary>
		/// A named entry with its own armour class and hit points, kept apart from the character's
		/// HitStats.
		/// </summary>
		[Serializable]
		public class DS_SubSystemData
		{
			public 		string  Name;
			[TextArea (minLines: 1, maxLines: 10)]  public string Description;
			public		int		ArmourClass;
			public		int		HitPointsLeft;
			public		int		HitPointsMax;
		}
	}	// END DS_CharacterSingleJSON


	//---------------------------------------------------
}	// END SellaTro
