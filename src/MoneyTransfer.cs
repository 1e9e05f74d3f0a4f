/*
 * Records one money transfer, with its amount, receiver, sender and game date, and writes it to
 * and reads it from a binary savegame stream.
 */
using System;
using System.IO;

namespace ProjectAutomata {
    [System.Serializable, SavegameSpecialSerialized]
    public class MoneyTransfer : ISavegameSerializable {
        /// <summary>
        /// The amount of money that was transferred.
        /// </summary>
        [SavegameSerialized] public double amount;
        /// <summary>
        /// Who recieved the money.
        /// </summary>
        [SavegameSerialized] public IMoneyAgent reciever;
        /// <summary>
        /// Who sent the money.
        /// </summary>
        [SavegameSerialized] public IMoneyAgent sender;
        /// <summary>
        /// At which date the transfer was made.
        /// </summary>
        [SavegameSerialized] public GameDate date;


        /// <summary>
        /// Layout: the amount, then the receiver's and the sender's actor GUIDs as 16 bytes each,
        /// then year, month and day; Deserialize must read in exactly this order.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            writer.Write(amount);
            writer.Write(GuidMapper.instance.GetGUIDForObject(reciever.actor).ToByteArray());
            writer.Write(GuidMapper.instance.GetGUIDForObject(sender.actor).ToByteArray());
            writer.Write(date.Year);
            writer.Write(date.Month);
            writer.Write(date.Day);
        }

        public void Deserialize(BinaryReader reader) {
            amount = reader.ReadDouble();
            Guid recieverGuid = new Guid(reader.ReadBytes(16));
            Guid senderGuid = new Guid(reader.ReadBytes(16));
            // GUIDs are turned back into actors through GuidMapper, so both actors must already be
            // known to it when this runs; their IMoneyAgent components are then fetched.
            IActor actor1 = GuidMapper.instance.GetObjectByGuid<IActor>(recieverGuid);
            IActor actor2 = GuidMapper.instance.GetObjectByGuid<IActor>(senderGuid);
            reciever = actor1.Get<IMoneyAgent>();
            sender = actor2.Get<IMoneyAgent>();
            date = new GameDate(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }
    }
}
