/*
 * Writes the full commit hash, short hash and branch into a UI text on Start, as "Build info:"
 * followed by a line of the form full (short) [branch]. Subclasses override Start to change the
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectAutomata.EditorExtension;

namespace ProjectAutomata
{
    public class GitVersionUI : MonoBehaviour
    {
        [Header("UI")]
        public Text text;

        [Multiline]
        public string fullCommitHash;
        public string shortCommitHash;
        public string branch;

        public virtual void Start()
        {
            this.text.text =  "Build info: \r\n" + this.fullCommitHash + " (" + this.shortCommitHash + ") " + $"[{this.branch}]";
        }
    }
}
