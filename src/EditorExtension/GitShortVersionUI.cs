/*
 * Shows only the short commit hash by overriding the base label text; GitBuildInfo groups the hash
 * and branch strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata.EditorExtension
{
    public class GitShortVersionUI : GitVersionUI
    {
        public override void Start()
        {
            this.text.text = "Build hash: " + this.shortCommitHash;
        }
    }

    public class GitBuildInfo
    {
        public string fullCommitHash;
        public string shortCommitHash;
        public string branch;
    }
}
