/*
 * Parses award definitions from configuration dictionaries into AwardData and defines the award
 * entry types that data holds. AwardDataParser reads currency amounts under each currency's name
 * or abbreviation, plus "inv", "exp", "tf" and "real" sections; amounts may be numbers or
 * expressions evaluated against optional variables. Each AwardEntry subclass applies itself to a
 * save game, describes itself, writes itself back in the dictionary shape the parser reads, and
 * merges with a like entry. A static deserializer picks the concrete subclass from the field names
 * a serialized dictionary contains.
 */
using System;
using System.Collections.Generic;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving
{
	public class AwardDataParser
	{
		private static AwardDataParser instance;

		public AwardDataParser()
		{
		}

		/// <summary>
		/// Created lazily on first access; the setter allows replacing it, for example with a
		/// subclass overriding ConstructFromDictionary.
		/// </summary>
		public static AwardDataParser Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AwardDataParser();
				}
				return instance;
			}
			set
			{
				instance = value;
			}
		}
		public virtual  AwardData ConstructFromDictionary(Dictionary<string, object> awardsObj, EvaluatorVariables context = null)
		{
			if (awardsObj == null)
			{
				return null;
			}
			AwardData data = new AwardData();
			foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType)))
			{
				// The enum name is tried first and the abbreviation only when that yields 0;
				// amounts of zero or less add nothing.
				int amount = ParseAmount(awardsObj, type.ToString(), context);
				if (amount == 0) 
				{
					amount = ParseAmount(awardsObj, type.GetConfiguration().Abbreviation, context);
				}
				if (amount > 0)
				{
					data.AddCurrency(type, amount);
				}
			}
			if (awardsObj.ContainsKey("inv"))
			{
				List<object> inv = awardsObj.GetList<string>("inv", ',');
				foreach (object invObj in inv)
				{
					string id;
					int amount;
					// Inventory entries are either a bare id with amount 1 or a dictionary with
					// "id" and "amt" (default 1); elements of any other type are skipped.
					if (invObj is Dictionary<string, object>)
					{
						Dictionary<string, object> invDict = (Dictionary<string, object>)invObj;
						id = invDict.Get("id", string.Empty);
						amount = ParseAmount(invDict, "amt", context, 1);
					}
					else if (invObj is string)
					{
						id = invObj.ToString();
						amount = 1;
					}
					else
					{
						continue;
					}
					data.AddInventory(id, amount);
				}
			}
			if (awardsObj.ContainsKey("exp"))
			{
				List<object> exp = awardsObj.GetList<string>("exp", ',');
				foreach (object expObj in exp)
				{
					if (expObj is string)
					{
						string id = (string)expObj;
						data.AddExpirable(id);
					}
				}
			}

			if (awardsObj.ContainsKey("tf"))
			{
				List<object> tf = awardsObj.GetList<string>("tf", '\0');
				foreach (object tfObj in tf)
				{
					Dictionary<string, object> tfDict = tfObj as Dictionary<string, object>;
					if (tfDict != null)
					{
						// The type defaults to "bas"; an unrecognized type drops the entry, while
						// a missing "amt" gives 0 and a missing "pay" gives 1.
						string typeString = tfDict.Get("typ", "bas");
						CurrencyType? type = GetCurrencyTypeFromString(typeString);
						if  (type != null)
						{
							int amount = ParseAmount(tfDict, "amt", context);
							int payout = ParseAmount(tfDict, "pay", context, 1);
							data.AddTrustFund(type.Value, amount, payout);
						}
					}
				}
			}
			if (awardsObj.ContainsKey("real"))
			{
				Dictionary<string, object> real = awardsObj.GetChildDictionary("real");

				// Missing fields of the real-item section become empty strings.
				data.AddRealItem(real.Get("id", string.Empty),
					real.Get("name", string.Empty),
					real.Get("verificationCode", string.Empty));
			}


			return data;
		}
		
		/// <summary>
		/// Boxed numbers go through Convert.ToInt32, which rounds to the nearest integer; any other
		/// value is read as its text, parsed as an infix expression, evaluated with the context and
		/// truncated by the cast. So 2.7 gives 3 but the text "2.7" gives 2. A missing key or text
		/// that does not parse returns defaultValue.
		/// </summary>
		protected static int ParseAmount(Dictionary<string, object> dict, string key, EvaluatorVariables context, int defaultValue = 0)
		{
			if (dict.ContainsKey(key))
			{
				object obj = dict[key];
				if (obj is int || obj is uint || obj is long || obj is ulong || obj is float || obj is double || obj is byte || obj is sbyte || obj is short || obj is ushort)
				{
					return Convert.ToInt32(obj);
				}
				else
				{
					string text = obj.ToString();
					if (!string.IsNullOrEmpty(text))
					{
						bool hasVariables;
						EvaluatorFunc<double> func = ExpressionParser.ParseInfixToFunction<double>(text, out hasVariables, false);
						if (func != null)
						{
							return (int)func(context);
						}
					}
				}
			}
			return defaultValue;
		}
		
		/// <summary>
		/// Matches either the enum name or the configured abbreviation, returning the first match
		/// in enum order, or null if none match.
		/// </summary>
		public CurrencyType? GetCurrencyTypeFromString(string name)
		{
			foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType)))
			{
				if (name == type.ToString() || name == type.GetConfiguration().Abbreviation)
				{
					return type;
				}
			}
			return null;
		}
	}

	public abstract class AwardEntry : ReflectionSerializable
	{
		/// <summary>
		/// Chains onto any deserializer already registered, trying it first. Only if it yields
		/// nothing is the subclass chosen by key, and the first key found wins, so a dictionary
		/// holding both "ItemID" and "Type" becomes an inventory entry. Returns null when no key
		/// matches.
		/// </summary>
		static AwardEntry()
		{
			Func<object, object> oldDeserializer = ReflectionSerialization.GetDeserializer<AwardEntry>();
			ReflectionSerialization.SetDeserializer<AwardEntry>(obj => {
				if (oldDeserializer != null)
				{
					object result = oldDeserializer(obj);
					if (result != null)
					{
						return result;
					}
				}
				IDictionary<string, object> dict = (IDictionary<string, object>)obj;
				object actualObj = null;
				if (dict.ContainsKey("Withdrawn"))
				{
					actualObj = new AwardEntryTrustFund();
				}
				else if (dict.ContainsKey("ExpirableItemID"))
				{
					actualObj = new AwardEntryExpirable();
				}
				else if (dict.ContainsKey("ItemID"))
				{
					actualObj = new AwardEntryInventory();
				}
				else if (dict.ContainsKey("VerificationCode"))
				{
					actualObj = new AwardEntryRealItem();
				}
				else if (dict.ContainsKey("Type"))
				{
					actualObj = new AwardEntryCurrency();
				}
				if (actualObj != null)
				{
					ReflectionSerialization.Deserialize(actualObj, new ReflectionDeserializer(dict));
					return actualObj;
				}
				return null;
			});
		}

		/// <summary>
		/// Amounts below 1 are rejected. The internal parameterless subclass constructors pass 1
		/// with a placeholder key to give the deserializer an instance to fill.
		/// </summary>
		public AwardEntry(string key, int amount) {
			if (amount <= 0) {
				throw new ArgumentException("Amount for award must be at least 1, but was " + amount, "amount");
			}
			Amount = (Renratix.Util.SecureValue)amount;
			Key = key;
		}

		public string Key {get; private set;}
		public Renratix.Util.SecureValue Amount {get; private set;}

		public enum Validity
		{
			Valid,
			ConditionallyInvalid, // Doesn't show up in the rewards screen or earned rewards screen but still accepts the reward
			AlwaysInvalid, // Doesn't show up anywhere and doesn't get awarded
		}

		public abstract void Apply(ISaveGameBase saveGame, string source);
		public abstract string GetDisplayString();
		public abstract void AddToDictionary(Dictionary<string, object> dict);
		public abstract AwardEntry Combine(AwardEntry other);

		public virtual AwardEntry GetEntryForTransaction(ISaveGameBase saveGame) {
			return this;
		}
		public virtual void AddToContext(EvaluatorVariables context)
		{
			// Exposes the amount to expressions under this entry's Key, for example
			// "Award.Currency." followed by the currency name.
			context.SetVariable(Key, (int)Amount);
		}
		public virtual string QuantityDisplay
		{
			get
			{
				return Amount.ToString();
			}
		}
		public virtual Validity GetValidity(ISaveGameBase saveGame)
		{
			return Validity.Valid;
		}
		public virtual int DisplayOrder 
		{
			get { return 0; }
		}
	}

	public class AwardEntryCurrency : AwardEntry
	{
		public CurrencyType Type;

		internal AwardEntryCurrency() : base("Award.Currency.<Unset>", 1)
		{
		}

		/// <summary>
		/// The base constructor runs first, so an invalid amount is reported before an undefined
		/// currency value.
		/// </summary>
		public AwardEntryCurrency(CurrencyType type, int amount) : base("Award.Currency." + type, amount) 
		{
			if (!Enum.IsDefined(typeof(CurrencyType), type)) 
			{
				throw new ArgumentException("Invalid award type " + type, "type");
			}
			Type = type;
		}
		public override void Apply(ISaveGameBase saveGame, string source) {
			saveGame.Currency.GetCurrency(Type).AwardInGame((int)Amount, source);
		}
		public override string GetDisplayString() {
			return Type.ToString((int)Amount, false);
		}
		public override void AddToDictionary(Dictionary<string, object> dict) {
			dict[Type.GetConfiguration().Abbreviation] = (int)Amount;
		}
		/// <summary>
		/// Only entries of the same currency merge; 3 and 4 give a new entry of 7, and null means
		/// the two cannot be combined.
		/// </summary>
		public override AwardEntry Combine(AwardEntry other) {
			if (other is AwardEntryCurrency) 
			{
				AwardEntryCurrency o = (AwardEntryCurrency)other;
				if (o.Type == Type) 
				{
					return new AwardEntryCurrency(Type, (int)Amount + (int)other.Amount);
				}
			}
			return null;
		}
		public override Validity GetValidity(ISaveGameBase saveGame) {
			// Awards of a currency already at its cap are AlwaysInvalid.
			return saveGame.Currency.GetCurrency(Type).MaxedOut ? Validity.AlwaysInvalid : Validity.Valid;
		}
		public override int DisplayOrder {
			// Currencies come first, in the order of CurrencyConfiguration.SortOrder:
			get 
			{
				// Currency entries fall in the 100-plus range, between real items (-1) and
				// inventory (200).
				return 100 + Type.GetConfiguration().SortOrder;
			}
		}
	}

	public class AwardEntryRealItem : AwardEntry
	{
		public string ID;
		public string Name;
		public string VerificationCode;

		internal AwardEntryRealItem() : base("Award.RealPrize.<Unset>", 1)
		{
		}

		/// <summary>
		/// The key is built from the display name and the amount is always 1.
		/// </summary>
		public AwardEntryRealItem(string id, string name, string verificationCode) : base("Award.RealPrize." + name, 1) 
		{
			this.ID = id;
			this.Name = name;
			this.VerificationCode = verificationCode;
		}
		/// <summary>
		/// Changes no balance; records a transaction keyed by the verification code, at the current
		/// game time, with this entry as its contents.
		/// </summary>
		public override void Apply(ISaveGameBase saveGame, string source) {
			TransactionData transactionData = new TransactionData(saveGame, VerificationCode, GameTime.Now);
			transactionData.Contents = new AwardData { this };
			
			saveGame.TransactionsBase.AddTransaction(transactionData);
		}
		public override string GetDisplayString() {
			return Name;
		}
		public override void AddToContext(EvaluatorVariables context) {
			// Every real prize sets the same variable to 1, whatever its name.
			context.SetVariable("Award.RealPrize", 1);
		}
		public override void AddToDictionary(Dictionary<string, object> dict) {
			dict["real"] = new Dictionary<string, object>
			{
				{"id", ID},
				{"name", Name},
				{"verificationCode", VerificationCode},
			};
		}
		public override AwardEntry Combine(AwardEntry other) {
			return null; // We don't want these combined.
		}
		public override int DisplayOrder {
			get { return -1; }
		}
	}

	public class AwardEntryInventory : AwardEntry
	{
		public string ItemID;

		internal AwardEntryInventory() : base("Award.Inventory.<Unset>", 1)
		{
		}

		public AwardEntryInventory(string inventoryItem, int amount) : base("Award.Inventory." + inventoryItem, amount) 
		{
			this.ItemID = inventoryItem;
		}
		public override void Apply(ISaveGameBase saveGame, string source) {
			saveGame.Inventory.AwardInGame(ItemID, (int)Amount);
		}
		public override string GetDisplayString() {
			// Returns null when the item is missing from the configuration or has no award text;
			// otherwise, for example, "Gem x3".
			InventoryItem invItem = ConfigurationFile.Instance.Inventory.Get(this.ItemID);
			if (invItem == null) 
			{
				return null;
			}
			string name = invItem.AwardString;
			if (string.IsNullOrEmpty(name)) 
			{
				return null;
			}
			return name + " x" + Amount;
		}
		public override void AddToContext(EvaluatorVariables context) {
			context.SetVariable("Award.Inventory." + ItemID, (int)Amount);
		}
		/// <summary>
		/// Appends to any existing "inv" list, writing a bare id for an amount of 1 and an id/amt
		/// dictionary otherwise, matching what the parser reads.
		/// </summary>
		public override void AddToDictionary(Dictionary<string, object> dict) {
			List<object> invList = dict.GetList<string>("inv", '\0');
			if (invList == null) {
				dict["inv"] = invList = new List<object>();
			}
			if ((int)Amount == 1) {
				invList.Add(ItemID);
			} else {
				invList.Add(new Dictionary<string, object> {
					{"id", ItemID},
					{"amt", (int)Amount},
				});
			}
		}
		public override AwardEntry Combine(AwardEntry other) {
			AwardEntryInventory o = other as AwardEntryInventory;
			// Entries for different items, or of another type, do not merge.
			if (o == null || o.ItemID != ItemID) 
			{
				return null;
			}
			return new AwardEntryInventory(ItemID, (int)Amount + (int)other.Amount);
		}
		
		public override int DisplayOrder {
			// Inventory items, even if removed from the config somehow, always come before real items:
			get { return 200; }
		}
	}
}
