/*
 * Declares empty marker attributes that carry no data or behavior; each only tags code, and its
 * AttributeUsage limits where it may be applied.
 */
using System;

// ReSharper disable once CheckNamespace
namespace TorviVan.Annotations
{
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcEditorTemplateAttribute : Attribute
  {
  }

  /// <summary>
  /// Unlike the others, this one derives from PathReferenceAttribute rather than from Attribute
  /// directly.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcViewAttribute : PathReferenceAttribute
  {
  }
  
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
  public sealed class AspMvcActionSelectorAttribute : Attribute
  {
  }
  
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited=true)]
  public sealed class RazorSectionAttribute : Attribute
  {
  }  
}
