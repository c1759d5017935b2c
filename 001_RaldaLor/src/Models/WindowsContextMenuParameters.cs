using System;
using System.Collections.Generic;

namespace RaldaLor.Models
{
    /// <summary>
    /// 资源管理器右键菜单的操作
    /// </summary>
    public enum CMAction
    {
        OpenWith,
        ExtractFiles,
        ExtractHere,
        Compress
    }

    /// <summary>
    /// 资源管理器右键菜单传入的参数："?action=ExtractHere&amp;path=...&amp;path=...&amp;target=..."（值为 URL 编码）
    /// </summary>
    public class WindowsContextMenuParameters
    {
        public CMAction Action { get; set; }

        public List<string> PathList { get; } = new List<string>();

        /// <summary>
        /// 压缩时的目标文件名
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// 缺少操作或路径、操作未知、压缩缺少目标时返回 null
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
