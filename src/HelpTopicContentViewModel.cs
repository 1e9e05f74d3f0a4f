/*
 * Represents one piece of a help topic's parsed body, either a text block or an image, and is
 * built only through its two factory methods. HelpTopicLink pairs a link label with the content
 * entry that the link scrolls to.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class HelpTopicContentViewModel
    {
        private const int DEFAULT_IMAGE_HEIGHT = 100;

        public HelpTopicContentType type { get; private set; }

        // Text
        public bool isText => this.type == HelpTopicContentType.TEXT;
        public string text { get; private set; }

        // Image
        public bool isImage => this.type == HelpTopicContentType.IMAGE;
        public Sprite image { get; private set; }
        public float iamgeHeight { get; private set; }

        public static HelpTopicContentViewModel CreateText(string text)
        {
            var viewModel = new HelpTopicContentViewModel();
            viewModel.type = HelpTopicContentType.TEXT;
            viewModel.text = text;
            return viewModel;
        }

        /// <summary>
        /// image names a texture in the mod loader's assets.
        /// </summary>
        public static HelpTopicContentViewModel CreateImage(string image, int height = 0)
        {
            // Without a loader, or when no texture is found, Unity's white texture is used, so an
            // image entry is always produced.
            var texture = ModLoader.instance != null ? ModLoader.instance.assets.GetObject<Texture2D>(image) : null;
            if (!texture) texture = Texture2D.whiteTexture;
            // The sprite covers the whole texture and has a centred pivot.
            var rect = new Rect(0, 0, texture.width, texture.height);

            var viewModel = new HelpTopicContentViewModel();
            viewModel.type = HelpTopicContentType.IMAGE;
            viewModel.image = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
            // Zero or negative heights fall back to 100: CreateImage("map", 0) gives 100, while a
            // height of 250 stays 250.
            viewModel.iamgeHeight = height <= 0 ? HelpTopicContentViewModel.DEFAULT_IMAGE_HEIGHT : height;
            
            return viewModel;
        }
    }

    public class HelpTopicLink
    {
        public string text;
        public HelpTopicContentViewModel target;
    }
}
