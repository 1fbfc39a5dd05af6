using System;
using System.Diagnostics;

namespace JetBrains.Annotations
{
    /// <summary>
    /// Conditional on JETBRAINS_ANNOTATIONS, so these attributes are dropped from the compiled code
    /// unless that symbol is defined; they only guide analysis tools.
    /// </summary>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property
      | AttributeTargets.Delegate | AttributeTargets.Field)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class ItemNotNullAttribute : Attribute { public ItemNotNullAttribute() { } }

    /// <summary>
    /// Marks that elements of a collection or task result may be null.
    /// </summary>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property
      | AttributeTargets.Delegate | AttributeTargets.Field)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class ItemCanBeNullAttribute : Attribute { public ItemCanBeNullAttribute() { } }
}
