using System;
using System.IO;
using System.Text;

namespace ProjectAutomata {
    /// <summary>
    /// A single payment record between two money agents. It is saved by category name and actor
    /// GUIDs.
    /// </summary>
    [Serializable, SavegameSpecialSerialized]
    public class MoneyBill : ISavegameSerializable {
		/// <summary>
		/// The amount of the bill.
		/// </summary>
		[SavegameSerialized] public double amount;
		/// <summary>
		/// The category of this bill.
		/// </summary>
		[SavegameSerialized] public MoneyBillCategory category;
		/// <summary>
		/// The account that received the bill.
		/// </summary>
		[SavegameSerialized] public IMoneyAgent recipient;
		/// <summary>
		/// The account that originated the bill.
		/// </summary>
		[SavegameSerialized] public IMoneyAgent originator;
		/// <summary>
		/// The game date this bill was originated at.
		/// </summary>
		[SavegameSerialized] public GameDate date;

        /// <summary>
        /// Creates a bill and computes is issuance date.
        /// </summary>
        /// <param name="recipient">Which account receives the bill.</param>
        /// <param name="originator">Which account originates / issues the bill.</param>
        /// <param name="amount">The amount on the bill.</param>
        /// <param name="category">The category which defines how the bill displays.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static MoneyBill Create(IMoneyAgent originator, IMoneyAgent recipient, double amount, MoneyBillCategory category) {
            // Category cannot be null: the history key and the saved data both read it.
            if (category == null) {
                throw new ArgumentNullException("Money bill category cannot be null!");
            }
            MoneyBill bill = new MoneyBill();
            bill.amount = amount;
            bill.category = category;
            bill.date = ManagerBehaviour<TimeManager>.instance.today;
            bill.originator = originator;
            bill.recipient = recipient;
            return bill;
        }

        /// <summary>
        /// Shallow copy: the agents and category are shared, only the amount and date fields are
        /// separate.
        /// </summary>
        public MoneyBill Clone() {
            MoneyBill bill = new MoneyBill();
            bill.amount = amount;
            bill.category = category;
            bill.date = date;
            bill.originator = originator;
            bill.recipient = recipient;
            return bill;
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Money Bill (");
            sb.Append(amount);
            sb.Append(",");
            // Logs only whether a category is set, using Unity's object truthiness.
            sb.Append(category ? true : false);
            sb.Append(",");
            sb.Append(recipient);
            sb.Append(",");
            sb.Append(originator);
            sb.Append(",");
            sb.Append(date);
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// The field order here must match Deserialize exactly: amount, date parts, category name,
        /// recipient GUID, originator GUID.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            writer.Write(amount);
            writer.Write(date.Year);
            writer.Write(date.Month);
            writer.Write(date.Day);
            writer.Write(category.name);
            writer.Write(GuidMapper.instance.GetGUIDForObject(recipient.actor).ToByteArray());
            writer.Write(GuidMapper.instance.GetGUIDForObject(originator.actor).ToByteArray());
        }

        public void Deserialize(BinaryReader reader) {
            amount = reader.ReadDouble();
            date = new GameDate(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            category = GameData.instance.GetAsset<MoneyBillCategory>(reader.ReadString());
            // Agents can register after the load is complete, as these are not destroyed together with
            // the agent object. Hence we have to fetch the agents after load.
            Guid recipientGuid = new Guid(reader.ReadBytes(16));
            Guid originatorGuid = new Guid(reader.ReadBytes(16));

            // The actors must already be known to the GuidMapper when this runs.
            IActor actor1 = GuidMapper.instance.GetObjectByGuid<IActor>(recipientGuid);
            IActor actor2 = GuidMapper.instance.GetObjectByGuid<IActor>(originatorGuid);
            recipient = actor1.Get<IMoneyAgent>();
            originator = actor2.Get<IMoneyAgent>();
        }
    }
}
