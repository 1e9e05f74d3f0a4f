/*
 * Builds the help panel's topic list from every HelpTopic asset in the game data, sorted by
 * uiOrder, and tracks which topic is selected. Following a link selects its topic first, then asks
 * the child link helpers to scroll to the matching content.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class HelpPanelViewModel : MonoBehaviour
    {
        public List<HelpTopic> models { get; } = new List<HelpTopic>();
        public List<HelpTopicViewModel> topics { get; private set; }

        public TMPro.TMP_FontAsset linksFont;

        public void SelectTopic(HelpTopicViewModel topicToSelect)
        {
            // Exactly one topic ends up selected when the argument is in the list; otherwise every
            // topic is cleared.
            foreach (var topic in this.topics)
            {
                topic.isSelected = topic == topicToSelect;
            }
        }

        public void NaviateTo(HelpTopicViewModel topic, HelpTopicLink link)
        {
            SelectTopic(topic);

            var helpers = ListPool<HelpTopicLinkNavigationHelper>.Get();
            // This overload collects only active child helpers.
            this.GetComponentsInChildren(helpers);

            // The first matching helper scrolls, and later matches are ignored.
            foreach(var helper in helpers)
            {
                if (helper.IsLinkTarget(link))
                {
                    helper.NavigateTo();
                    break;
                }
            }

            ListPool<HelpTopicLinkNavigationHelper>.Return(helpers);
        }

        private void Awake()
        {
            GameData.instance.GetAssets(this.models);
            // Sorts in ascending order: comparing uiOrder 3 with 1 gives 2, so the 3 sorts after
            // the 1.
            models.Sort((HelpTopic x, HelpTopic y) => { return x.uiOrder - y.uiOrder;  });

            this.topics = this.models
                .Select((HelpTopic x) => { return new HelpTopicViewModel(x, this.linksFont); })
                .ToList();

            // The first topic starts selected; with no topic assets, nothing is selected.
            if (this.topics.Count > 0)
            {
                this.SelectTopic(this.topics[0]);
            }
        }
    }

    /// <summary>
    /// Help topic asset whose body mixes plain text with brace commands that HelpTopicViewModel
    /// parses.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Topic", menuName = "Rise of Industry/Help Topic")]
    public class HelpTopic : ScriptableObject
    {
        public int uiOrder;
        public string title;
        [TextArea(10, int.MaxValue)]
        public string body;
    }
}
