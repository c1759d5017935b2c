using System;
using System.Collections.Generic;

namespace RaldaLor.Models
{
    /// <summary>
    /// The actions of the Explorer context menu
    /// </summary>
    public enum CMAction
    {
        OpenWith,
        ExtractFiles,
        ExtractHere,
        Compress
    }

    /// <summary>
    /// The parameters the Explorer context menu passes: "?action=ExtractHere&amp;path=...&amp;path=...&amp;target=..." (URL-encoded values)
    /// </summary>
    public class WindowsContextMenuParameters
    {
        public CMAction Action { get; set; }

        public List<string> PathList { get; } = new List<string>();

        /// <summary>
        /// The target file name when compressing
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// null when the action or path is missing, the action is unknown, or Compress has no target
        /// </summary>
        public static WindowsContextMenuParameters ParseParameters(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }

            var result = new WindowsContextMenuParameters();
            bool hasAction = false;
            foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = part.IndexOf('=');
                if (pos <= 0)
                {
                    continue;
                }
                string key = part.Substring(0, pos);
                string value = Uri.UnescapeDataString(part.Substring(pos + 1).Replace('+', ' '));
                if (key.Equals("action", StringComparison.OrdinalIgnoreCase))
                {
                    CMAction action;
                    if (!Enum.TryParse(value, true, out action) || !Enum.IsDefined(typeof(CMAction), action))
                    {
                        return null;
                    }
                    result.Action = action;
                    hasAction = true;
                }
                else if (key.Equals("path", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(value))
                {
                    result.PathList.Add(value);
                }
                else if (key.Equals("target", StringComparison.OrdinalIgnoreCase))
                {
                    result.TargetName = value;
                }
            }

            if (!hasAction || result.PathList.Count == 0
                || (result.Action == CMAction.Compress && string.IsNullOrWhiteSpace(result.TargetName)))
            {
                return null;
            }
            return result;
        }
    }
}
