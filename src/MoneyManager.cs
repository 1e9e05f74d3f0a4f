using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    /// <summary>
    /// Central balance store for all money agents; the balances are saved with the manager.
    /// </summary>
    [SavegameManagerObject]
    public class MoneyManager : ManagerBehaviour<MoneyManager> {
        [SavegameSpecialSerialized]
        public class Balances : SavegameDictionary<IMoneyAgent, double> {
            protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<IMoneyAgent, double> kvp) {
                writer.Write(GuidMapper.instance.GetGUIDForObject(kvp.Key.actor).ToByteArray());
                writer.Write(kvp.Value);
            }

            protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<IMoneyAgent, double> kvp) {
                bool found = GuidMapper.instance.TryRead(reader, out IActor actor);
                kvp = new KeyValuePair<IMoneyAgent, double>(found ? actor.Get<IMoneyAgent>() : null, reader.ReadDouble());
                return found;
            }
        }

        #region Fields
        #region Data Properties
        /// <summary>
        /// The former field name keeps old serialized data mapped to this field.
        /// </summary>
        [FormerlySerializedAs("treeDemolishCategory")]
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory buildingRefundCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory productTradeCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory buildingConstructionCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory cheatCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory buildingBuyoutCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory infrastructureConstructionCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory rentCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory upkeepCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory vehicleCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory vehicleUpkeepCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory transportRouteCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory permitPurchaseCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory terraformingCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory contracts;
        #endregion

        #region Serialized Properties
        [SerializeField] private Color _expenseColor = Color.red;
        [SerializeField] private Color _incomeColor = Color.green;
        [SavegameSerialized] private Balances _balances = new Balances();
        #endregion
        #endregion

        /// <summary>
        /// A dictionary of all agents with which money can be sent via the economy manager
        /// as well as the current balance of these agents. Is synced via the serialization and
        /// deserialization process.
        /// </summary>
        public Dictionary<IMoneyAgent, double> balances {
            get { return _balances.dictionary; }
        }

        /// <summary>
        /// Clears the balances so that references to agents from this scene do not outlive it.
        /// </summary>
        public override void OnDestroy() {
            _balances.Clear();
            _balances = null;
        }

        /// <summary>
        /// Allows an agent to register at the money manager.
        /// </summary>
        /// <param name="agent"></param>
        public void RegisterAgent(IMoneyAgent agent, double startBalance = 0) {
            if (balances.ContainsKey(agent)) return;

            balances.Add(agent, startBalance);
        }

        /// <summary>
        /// Checks whether the agent is registered at the money manager.
        /// </summary>
        /// <param name="agent"></param>
        /// <returns></returns>
        public bool HasAgent(IMoneyAgent agent) {
            return balances.ContainsKey(agent);
        }

        /// <summary>
        /// Transfers money between two agents in game without instantiating any game objects.
        /// </summary>
        /// <param name="sender">The sender of the money.</param>
        /// <param name="reciever">The recipient of the money.</param>
        /// <param name="amount">The amount of money to transfer.</param>
        public void Transfer(IMoneyAgent sender, IMoneyAgent reciever, double amount) {
            RegisterAgent(sender);
            RegisterAgent(reciever);

            if (!sender.infiniteMoney) balances[sender] -= amount;
            if (!reciever.infiniteMoney) balances[reciever] += amount;
        }

        /// <summary>
        /// Gets the current balance for an agent.
        /// </summary>
        /// <param name="agent"></param>
        /// <returns>The current agent balance.</returns>
        public double GetBalance(IMoneyAgent agent) {
            RegisterAgent(agent);
            return agent.infiniteMoney ? double.PositiveInfinity : balances[agent];
        }

        /// <summary>
        ///  Sets the current balance for an agent.
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="balance"></param>
        public void SetBalance(IMoneyAgent agent, double balance) {
            RegisterAgent(agent);
            if (agent.infiniteMoney) return;
            balances[agent] = balance;
        }

        /// <summary>
        /// Sends money between two agents in a single function call. Sends MoneyBills to notify
        /// receiver and sender. Takes care of bill cloning if both agents have historical data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="receiver"></param>
        /// <param name="amount"></param>
        /// <param name="billCategory">Bill category of the income / expense bills.</param>
        /// <param name="popupPosition">World position for spawning the pop-up.</param>
        /// <param name="popupDelay">Delay before showing the text popup.</param>
        public void EasyMoneySend(IMoneyAgent sender, IMoneyAgent receiver, double amount,
                MoneyBillCategory billCategory, Vector3? popupPosition = null, float popupDelay = 0) {
            // Create takes the originator first, so the income bill's originator is the receiver.
            // Both sides share one bill object unless both keep history.
            MoneyBill incomeBill = MoneyBill.Create(receiver, sender, amount, billCategory);
            MoneyBill expenseBill = incomeBill;
            // The clone matters only when both sides store the bill; otherwise one side can hold
            // the single instance alone.
            if (receiver.keepsHistoricalData && sender.keepsHistoricalData) {
                expenseBill = incomeBill.Clone();
            }

            // Log the income and expense with the corresponding agents before transferring money
            receiver.HandleBill(incomeBill);
            sender.HandleBill(expenseBill);

            // Show popups
            if (!Mathf.Approximately((float)amount, 0) && popupPosition.HasValue) {
                MoneyPopup(sender, receiver, amount, popupPosition.Value, popupDelay);
            }
        }

        /// <summary>
        /// Show a text popup for the current sender and receiver in game, i.e. where appropriate.
        /// </summary>
        private void MoneyPopup(IMoneyAgent sender, IMoneyAgent receiver, double amount,
            Vector3 popupPosition, float popupDelay) {
            bool isSenderPlayer = sender.actor == Player.localPlayer;
            bool isReceiverPlayer = receiver.actor == Player.localPlayer;

            // Quick rejection
            if (!isSenderPlayer && !isReceiverPlayer) return;
            if (isReceiverPlayer && GameOptions.showIncomePopups == OnOffSetting.OFF) return;
            if (isSenderPlayer && GameOptions.showExpensePopups == OnOffSetting.OFF) return;

            // Shows the absolute amount; the colour alone tells income from expense.
            string formattedAmount = Currency.ToString(System.Math.Abs(amount), CurrencyFormat.AUTO);
            Color popupColor = GetPopupColor(isSenderPlayer);

            TextPopupManager.instance.DisplayMessage(
                popupPosition,
                formattedAmount,
                popupColor,
                popupDelay
                );
        }

        /// <summary>
        /// Gets the text popup color for the given bill type.
        /// </summary>
        /// <param name="isExpense"></param>
        /// <returns></returns>
        private Color GetPopupColor(bool isExpense) {
            return isExpense ? _expenseColor : _incomeColor;
        }
    }
}
