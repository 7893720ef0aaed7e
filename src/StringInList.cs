using System;
using System.Reflection;
using UnityEngine;

public class StringInList : PropertyAttribute {

	// Reflection is used to find the method that defines the list of values to use
	// That method can be passed in by name.
	public delegate string[] GetStringList();

	// A list of the allowed values that can be edited in the inspector.
	public string[] List { get; private set; }

	// A constructor for defining a set list of strings in the inspector.
	public StringInList(params string[] list) => List = list;

	// A constructor for getting a list of strings that are returned from a function on a given type.
	// Ex: If Foo has a method called GetBar, then this attribute is called like:
	// [StringInList(typeof(Foo), "GetBar")]
	public StringInList(Type type, string methodName)
	{
		// GetMethod by name only finds a public method. It is invoked with no target and no
		// arguments, so it must be static and parameterless.
		MethodInfo method = type.GetMethod(methodName);
		// List stays null if the method returns anything other than string[] or is not found.
		if (method != null)
			List = method.Invoke(null, null) as string[];
		else
			Debug.LogError("NO SUCH METHOD " + methodName + " FOR " + type);
	}

}
