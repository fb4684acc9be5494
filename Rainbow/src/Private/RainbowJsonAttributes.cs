/*
 * Markers on the model classes telling how a class is turned into JSON and back: avoided by the
 * generic parser, needing its own serialisation, parsed by its own code, written under a given
 * name, or with its names kept as written (no camel case).
 */
using System;

namespace Rainbow.Private
{
    public sealed class RainbowJsonAvoidParserAttribute : Attribute
    {
    }

    public sealed class RainbowJsonNeedSerializationAttribute : Attribute
    {
    }

    public sealed class RainbowJsonSpecificParserAttribute : Attribute
    {
    }

    public sealed class RainbowJsonNoCamelCaseAttribute : Attribute
    {
    }

    public sealed class RainbowJsonSpecificNameAttribute : Attribute
    {
        public string Name { get; }

        public RainbowJsonSpecificNameAttribute(string name)
        {
            Name = name;
        }
    }
}
