/*
 * Enumerates two settings kinds, User (value 0) and Shared (value 1).
 */
namespace PowerRegister {
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    public enum SettingsType {
        User,
        Shared
    }
}
