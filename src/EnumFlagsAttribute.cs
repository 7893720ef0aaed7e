/*
 * Empty PropertyAttribute subclass, used only as a marker on serialized fields.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute { }
