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

    /// <summary>
    /// Marks that the value of the marked element could be null.
    /// </summary>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property
      | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class CanBeNullAttribute : Attribute { public CanBeNullAttribute() { } }

    /// <summary>
    /// Marks that the value of the marked element can never be null.
    /// </summary>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property
      | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class NotNullAttribute : Attribute { public NotNullAttribute() { } }

    /// <summary>
    /// Marks a publicly available API that is used from outside and must not be removed as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class PublicAPIAttribute : Attribute { public PublicAPIAttribute() { } }

    /// <summary>
    /// Marks that the method has no observable side effects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class PureAttribute : Attribute { public PureAttribute() { } }

    /// <summary>
    /// Marks the method that raises INotifyPropertyChanged.PropertyChanged for the named property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }
    }

    /// <summary>
    /// Marks that the strings of the marked element should be localised.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        public LocalizationRequiredAttribute() { }
    }
}
