/*
 * Turns input bindings into display text. InputEquivalent pairs each left or right modifier, and
 * each keypad or main plus and minus, with its counterpart, so InputManager treats either one as
 * the bound key. InputFormatter maps key codes and axes to short labels and falls back to the enum
 * name. It also expands {button:Name} tokens in text into the current binding of that named
 * button.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProjectAutomata {
    public class InputEquivalent {
        /// <summary>
        /// Each entry maps one direction only; the reverse pair is a separate entry. Indexer-style
        /// initializers assign rather than add, so a key listed twice keeps its last value instead
        /// of throwing.
        /// </summary>
        public static Dictionary<KeyCode, KeyCode> equivalent = new Dictionary<KeyCode, KeyCode> {
            [KeyCode.RightAlt] = KeyCode.LeftAlt,
            [KeyCode.LeftAlt] = KeyCode.RightAlt,
            [KeyCode.RightShift] = KeyCode.LeftShift,
            [KeyCode.LeftShift] = KeyCode.RightShift,
            [KeyCode.RightControl] = KeyCode.LeftControl,
            [KeyCode.LeftControl] = KeyCode.RightControl,
            [KeyCode.RightCommand] = KeyCode.LeftCommand,
            [KeyCode.LeftCommand] = KeyCode.RightCommand,
            [KeyCode.LeftApple] = KeyCode.RightCommand,
            [KeyCode.RightCommand] = KeyCode.LeftApple,
            [KeyCode.Plus] = KeyCode.KeypadPlus,
            [KeyCode.KeypadPlus] = KeyCode.Plus,
            [KeyCode.Minus] = KeyCode.KeypadMinus,
            [KeyCode.KeypadMinus] = KeyCode.Minus
        };
    }
    public class InputFormatter {
        /// <summary>
        /// Left and right variants share one label, so a binding prints the same whichever side it
        /// uses; KeyCode.None maps to an empty string.
        /// </summary>
        public Dictionary<KeyCode, string> keyStrings = new Dictionary<KeyCode, string> {
            {KeyCode.None, ""},
            { KeyCode.Alpha0, "0"},
            { KeyCode.Alpha1, "1"},
            { KeyCode.Alpha2, "2"},
            { KeyCode.Alpha3, "3"},
            { KeyCode.Alpha4, "4"},
            { KeyCode.Alpha5, "5"},
            { KeyCode.Alpha6, "6"},
            { KeyCode.Alpha7, "7"},
            { KeyCode.Alpha8, "8"},
            { KeyCode.Alpha9, "9"},
            { KeyCode.Mouse0, "LMB"},
            { KeyCode.Mouse1, "RMB"},
            { KeyCode.Mouse2, "MMB"},
            { KeyCode.RightAlt, "Alt"},
            { KeyCode.LeftAlt, "Alt"},
            { KeyCode.RightShift, "Shift"},
            { KeyCode.LeftShift, "Shift"},
            { KeyCode.RightControl, "Ctrl"},
            { KeyCode.LeftControl, "Ctrl"},
            { KeyCode.LeftCommand, "Command"},
            { KeyCode.RightCommand, "Command"},
            { KeyCode.UpArrow, "Up"},
            { KeyCode.DownArrow, "Down"},
            { KeyCode.RightArrow, "Right"},
            { KeyCode.LeftArrow, "Left"},
            { KeyCode.LeftBracket, "["},
            { KeyCode.RightBracket, "]"},
            { KeyCode.LeftParen, "("},
            { KeyCode.RightParen, ")"},
            { KeyCode.Plus, "+"},
            { KeyCode.KeypadPlus, "+"},
            { KeyCode.Minus, "-"},
            { KeyCode.KeypadMinus, "-"},
            { KeyCode.Ampersand, "&"},
            { KeyCode.BackQuote, "`"},
            { KeyCode.Comma, ","},
            { KeyCode.DoubleQuote, "\""},
            { KeyCode.Caret, "^"},
            { KeyCode.Dollar, "$"},
            { KeyCode.Equals, "="},
            { KeyCode.Exclaim, "!"},
            { KeyCode.Greater, ">"},
            { KeyCode.Less, "<"},
            { KeyCode.Hash, "#"},
            { KeyCode.Period, "."},
            { KeyCode.Slash, "/"},
            { KeyCode.Semicolon, ";"},
            { KeyCode.Underscore, "_"},
            { KeyCode.Question, "?"}
        };

        public Dictionary<AxisType, string> axisStrings = new Dictionary<AxisType, string> {
            { AxisType.ScrollWheel, "Scroll Wheel" }
        };

        public string Format(AxisType axisType) {
            if (axisStrings.TryGetValue(axisType, out var val))
                return val;
            return axisType.ToString();
        }
        /// <summary>
        /// Unlisted codes fall back to the enum name, e.g. KeyCode.Space gives Space and KeyCode.F1
        /// gives F1.
        /// </summary>
        public string Format(KeyCode keyCode) {
            if (keyStrings.TryGetValue(keyCode, out var val))
                return val;
            return keyCode.ToString();
        }
        /// <summary>
        /// Every token is replaced, not only the first. The text {button:A} or {button:B} holds two
        /// matches, because the lazy group stops at the first closing brace.
        /// </summary>
        public string Format(string text) {
            return buttonRegex.Replace(text, ReplaceButton);
        }
        static Regex buttonRegex = new Regex(@"\{button:(.*?)\}", RegexOptions.Compiled);
        string ReplaceButton(Match match) {
            var group = match.Groups[1].Value;
            // An unknown name gives null, which InputManager.ToString renders as the word Null.
            var button = InputManager.instance.GetInputButton(group);
            return InputManager.ToString(button);
        }

    }
}
