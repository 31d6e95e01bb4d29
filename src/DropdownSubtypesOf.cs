/*
 * Property attribute that stores a base type fixed at construction.
 */
using System;
using UnityEngine;

public class DropdownSubtypesOf : PropertyAttribute {
    public DropdownSubtypesOf (Type baseType) {
        this.BaseType = baseType;
    }
    public Type BaseType { get; private set; }
}
