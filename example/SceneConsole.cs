using System;
using System.Linq;
using System.Text;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The user's side of the console: what the screen shows, and line commands that act on the visible controls.
    /// While the modal dialog shows, only its controls can be reached, as its blocker would ensure.
    /// </summary>
    public static class SceneConsole
    {
        public const string Help = "Commands: click <button>, type <field> <text>, select <dropdown> <option>, show, frames <n>, quit";

        /// <summary>Runs one command; returns what to print (null for nothing).</summary>
        public static string Execute(AppScene scene, string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string value = args.Length > 1 ? args[1] : "";
            switch (words.FirstOrDefault()?.ToLowerInvariant())
            {
                case null:
                    return null;
                case "click":
                    if (Find<IPointerClickHandler>(scene, rest) is Component target)
                    {
                        Interaction.Click(target);
                        return null;
                    }
                    return $"No visible button \"{rest}\".";
                case "type":
                    if (args.Length > 0 && Find<InputField>(scene, args[0]) is InputField field)
                    {
                        Interaction.Type(field, value.Replace("\\n", "\n"));
                        return null;
                    }
                    return $"No visible field \"{rest}\".";
                case "select":
                    return args.Length > 0 && Find<Dropdown>(scene, args[0]) is Dropdown dropdown ? Select(dropdown, value) : $"No visible dropdown \"{rest}\".";
                case "show":
                    return Describe(scene);
                case "frames":
                    scene.RunFrames(int.TryParse(rest, out int count) ? count : 1);
                    return null;
                case "quit":
                    Application.Quit();
                    return null;
                default:
                    return Help;
            }
        }

        private static string Select(Dropdown dropdown, string option)
        {
            int index = dropdown.options.FindIndex(x => string.Equals(x.text, option, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                return $"No option \"{option}\" in {dropdown.name}.";
            }
            if (!dropdown.interactable || !dropdown.enabled)
            {
                return $"{dropdown.name} is disabled.";
            }
            Interaction.Select(dropdown, index);
            return null;
        }

        /// <summary>
        /// The first visible component of type T on an object matching target: its name, the end of its path
        /// (e.g. Manage/Back) or, for a button, its label; case is ignored.
        /// </summary>
        public static T Find<T>(AppScene scene, string target) where T : class
        {
            GameObject root = scene.Modal.gameObject.activeSelf ? scene.Modal.gameObject : scene.Root;
            return Find<T>(root.transform, "", target);
        }

        private static T Find<T>(Transform t, string path, string target) where T : class
        {
            if (!t.gameObject.activeSelf)
            {
                return null;
            }
            path += "/" + t.name;
            if (t.GetComponent<T>() is T found && (path.EndsWith("/" + target, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Label(t), target, StringComparison.OrdinalIgnoreCase)))
            {
                return found;
            }
            foreach (Transform child in t)
            {
                if (Find<T>(child, path, target) is T inChild)
                {
                    return inChild;
                }
            }
            return null;
        }

        private static string Label(Transform t) => t.GetComponent<Button>() != null ? t.GetComponentInChildren<Text>()?.text : null;

        /// <summary>The visible panels and dialogs with their controls and texts, one line each.</summary>
        public static string Describe(AppScene scene)
        {
            StringBuilder text = new StringBuilder();
            Describe(scene.Root.transform, "", text);
            return text.ToString().TrimEnd();
        }

        private static void Describe(Transform t, string indent, StringBuilder text)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf)
            {
                return;
            }
            if (go.GetComponent<ModePanel>() != null || go.GetComponent<ModalDialog>() != null || go.GetComponent<StatusPanel>() != null)
            {
                text.AppendLine($"{indent}== {go.name}");
                indent += "  ";
            }
            if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                text.AppendLine($"{indent}[{(toggle.isOn ? "x" : " ")}] {go.name}");
                return;
            }
            if (go.GetComponent<IPointerClickHandler>() != null)
            {
                bool disabled = go.GetComponent<Selectable>() is Selectable s && !s.interactable;
                text.AppendLine($"{indent}({Label(t) ?? go.name}){(disabled ? " disabled" : "")}");
                return;
            }
            if (go.GetComponent<InputField>() is InputField field)
            {
                text.AppendLine($"{indent}{go.name}: [{field.text}]");
                return;
            }
            if (go.GetComponent<Dropdown>() is Dropdown dropdown)
            {
                string options = string.Join(" | ", dropdown.options.Select(x => x.text));
                string selected = dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "";
                text.AppendLine($"{indent}{go.name}: <{selected}> of {{{options}}}");
                return;
            }
            if (go.GetComponent<Text>() is Text label && label.text != "")
            {
                text.AppendLine(indent + label.text.Replace("\n", "\n" + indent));
            }
            foreach (Transform child in t)
            {
                Describe(child, indent, text);
            }
        }
    }
}
