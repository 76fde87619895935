/*
 * Attribute that holds one arbitrary default value, read back through DefaultValue.
 */
using System;

public class DefaultPropertyValue : Attribute
{
    public readonly object DefaultValue;

    public DefaultPropertyValue(object defaultValue)
    {
        DefaultValue = defaultValue;
    }
}
