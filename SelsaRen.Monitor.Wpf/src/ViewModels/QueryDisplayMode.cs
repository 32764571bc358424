using System;
using System.Reflection;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Report content type used by editor
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum QueryDisplayMode
    {
        /// <summary>
        /// Serialized by name with the editor settings, so renaming a member breaks stored values.
        /// </summary>
        Group,
        Single
    }
}
