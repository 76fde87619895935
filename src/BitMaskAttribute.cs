/*
 * Two identical PropertyAttribute types, each storing the System.Type passed to its constructor in
 * a public m_propType field.
 */
using UnityEngine;
using System;

public class BitMaskAttribute : PropertyAttribute 
{
    public System.Type m_propType;
    
    public BitMaskAttribute(Type aType)
    {
        m_propType = aType;
    }
}

public class BitMaskNonFlagsAttribute : PropertyAttribute 
{
    public System.Type m_propType;
    
    public BitMaskNonFlagsAttribute(Type aType)
    {
        m_propType = aType;
    }
}
