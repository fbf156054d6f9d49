/*
 * Declares two attributes: one holding five per-type switches, three of them true by default, and
 * one empty marker limited to fields and properties and not inherited.
 */
using System;


namespace Boomlagoon.Json
{
  public sealed class JsonFactoryAttribute : Attribute
  {
    public bool isStatic;
    public bool ignoreInheritedMembers;
    public bool generate = true;
    public bool serializeFields = true;
    public bool serializeProperties = true;
  }

  [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, Inherited = false )]
  public sealed class JsonNonSerializedAttribute : Attribute
  {
  }
}
