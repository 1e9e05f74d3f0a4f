/*
 * Keeps a list of short-lived messages for the top bar. Static calls go through the one registered
 * instance: plain messages get a type, and auction results become either a neutral no-bidders
 * message or a winner message in the winner's colour. Each entry is stamped to expire ten
 * real-time seconds after creation, and Update removes expired entries.
 */
using ProjectAutomata;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
  public enum TopNotificationType
  {
    Good,
    Neutral,
    Bad,
    CustomColor,
  }

  /// <summary>
  /// destructionTime is measured on Time.realtimeSinceStartup, so expiry is unaffected by game
  /// speed or pause.
  /// </summary>
  public struct TopNotificationData
  {
    public string text;
    public TopNotificationType type;

    public Color customColor;

    public float destructionTime;

    public bool isGood => type == TopNotificationType.Good;
    public bool isBad => type == TopNotificationType.Bad;
    public bool isNeutral => type == TopNotificationType.Neutral;
    public bool isCustom => type == TopNotificationType.CustomColor;
  }

  [LocalizedType]
  public class TopNotificationsBar : MonoBehaviour
  {
    private const float notificationLivetimeInSeconds = 10f;

    private static TopNotificationsBar instance;

    [HideInInspector]
    public List<TopNotificationData> notifications = new List<TopNotificationData>();

    /// <summary>
    /// In the winner text, {0} is replaced by the winner's name and {1} by the auction description.
    /// </summary>
    public string auctionNoBiddersText = "Auction has ended without bidders";

    public string auctionPlayerHasWonText = "{0} won '{1}'";

    public static void CreateSimpleNotification(string text, TopNotificationType type)
    {
      if(instance)
        instance.CreateAndAddNotification(text, type);
      else
      {
        Debug.LogWarning("No TopNotificationsBar instance");
      }
    }

    /// <summary>
    /// Nothing is shown for an auction with bids but no description; with no highest bidder, the
    /// name is empty and the colour white.
    /// </summary>
    public static void CreateAuctionNotification(Auction auction)
    {
      if (auction == null || instance == null)
        return;
      if (auction.bids.count == 0)
      {
        instance.CreateNoBiddersNotification();
        return;
      }

      string auctionName = auction.description;
      if (string.IsNullOrEmpty(auctionName))
        return;
      string actorName = string.Empty;
      Color actorColor = Color.white;
      if (auction.highestBid.bidder != null)
      {
        actorName = auction.highestBid.bidder.actorName;
        actorColor = auction.highestBid.bidder.color;
      }

      instance.CreateAuctionWinnerNotification(actorName, auctionName, actorColor);
    }

    private void CreateAuctionWinnerNotification(string winnerName, string auctionName, Color winnerColor)
    {
      string text = auctionPlayerHasWonText;
      // Plain Replace is used, so a text without either placeholder is still used as it is.
      text = text.Replace("{0}", winnerName);
      text = text.Replace("{1}", auctionName);

      TopNotificationData data = CreateNotification(text, TopNotificationType.CustomColor);
      data.customColor = winnerColor;
      notifications.Add(data);
    }

    private void CreateNoBiddersNotification()
    {
      CreateAndAddNotification(
        auctionNoBiddersText,
        TopNotificationType.Neutral);
    }

    private void CreateAndAddNotification(string text, TopNotificationType type)
    {
      notifications.Add(CreateNotification(text, type));
    }

    private TopNotificationData CreateNotification(string text, TopNotificationType type)
    {
      return new TopNotificationData()
      {
        text = text,
        type = type,
        destructionTime = Time.realtimeSinceStartup + notificationLivetimeInSeconds
      };
    }

    private void Update()
    {
      // Iterates backwards so that RemoveAt does not shift entries that have not been checked yet.
      for(int i = notifications.Count - 1; i >= 0; i--)
      {
        if(Time.realtimeSinceStartup >= notifications[i].destructionTime)
        {
          notifications.RemoveAt(i);
        }
      }
    }

    private void Awake()
    {
      // The instance that wakes last becomes the target of the static calls; after OnDestroy they
      // only log a warning or return.
      instance = this;
    }

    private void OnDestroy()
    {
      instance = null;
    }
  }
}
