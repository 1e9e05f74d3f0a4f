/*
 * Wraps a HelpTopic asset and parses its body into an ordered list of text and image content, plus
 * a list of links. The body is plain text mixed with brace commands of the forms {link, label,
 * title} and {image, texture, height}. Parsing runs once, from the constructor. A malformed body
 * is logged and parsing stops, keeping whatever content was added before the error.
 */
using System;
using System.Collections.Generic;
using TMPro;

namespace ProjectAutomata
{
    public class HelpTopicViewModel
    {
        public HelpTopicViewModel(HelpTopic model, TMP_FontAsset linksFont)
        {
            this.model = model;
            this.linksFont = linksFont;

            this.InitializeUi();
        }

        public HelpTopic model { get; }
        public string title => this.model?.title;
        public string body => this.model?.body;
        public bool isSelected { get; set; }
        /// <summary>
        /// Links show as expanded only for the selected topic.
        /// </summary>
        public bool areLinksExpanded => this.isSelected;

        public List<HelpTopicContentViewModel> content { get; } = new List<HelpTopicContentViewModel>();
        public List<HelpTopicLink> links { get; } = new List<HelpTopicLink>();

        public TMP_FontAsset linksFont { get; }

        public void InitializeUi()
        {
            // A null body also lands in the catch below, because ParseBody reads its Length.
            try
            {
                ParseBody();
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogError($"Error parsing help topic '{this.model.name}'.");
                UnityEngine.Debug.LogException(e);
            }
        }

        private void ParseBody()
        {
            var start = 0;

            while(start < this.body.Length)
            {
                if(this.body[start] != '{')
                {
                    // A text run ends at the next brace or at the end of the body. Each run is
                    // trimmed, so whitespace between two commands becomes an empty text entry.
                    var end = this.body.IndexOf('{', start);
                    if (end < 0) end = this.body.Length;

                    var text = this.body.Substring(start, end - start).Trim();

                    this.AddContent(HelpTopicContentViewModel.CreateText(text));
                    start = end;
                }
                else
                {
                    var end = this.body.IndexOf('}', start);

                    // An unclosed brace stops parsing with a FormatException.
                    if (end < 0) throw new FormatException();
                    var command = this.body.Substring(start + 1, end - start - 1);

                    // Commas split the arguments, so a title that contains a comma yields more
                    // than three parts and is rejected.
                    var parts = command.Split(',');
                    // Command names ignore case, and unknown command names are skipped without any
                    // error.
                    var type = parts[0].Trim().ToLower();

                    if(type == "link")
                    {
                        if (parts.Length != 3) throw new FormatException();

                        var text = parts[1].Trim();
                        // Example: {link, Roads, building roads} adds a newline, the links font
                        // and <b>BUILDING ROADS</b> as one text entry, plus a link labelled Roads
                        // that points to that entry.
                        var linkTitle = $"\n<font={this.linksFont.name}><b>{parts[2].Trim().ToUpper()}</b></font>";

                        var target = this.AddContent(HelpTopicContentViewModel.CreateText(linkTitle));
                        this.links.Add(new HelpTopicLink() { text = text, target = target });
                    }
                    else if(type == "image")
                    {
                        if (parts.Length != 3) throw new FormatException();

                        var texture = parts[1].Trim();
                        // A non-numeric height makes int.Parse throw, which also ends parsing.
                        var height = int.Parse(parts[2].Trim());

                        this.AddContent(HelpTopicContentViewModel.CreateImage(texture, height));
                    }

                    // Parsing resumes just past the closing brace.
                    start = end + 1;
                }
            }
        }

        private HelpTopicContentViewModel AddContent(HelpTopicContentViewModel content)
        {
            this.content.Add(content);
            return content;
        }
    }
}
