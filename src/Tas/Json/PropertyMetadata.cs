/*
 * Describes a reflected member: its MemberInfo, whether it is a field, and its type.
 */
namespace Tas.Json
{
    using System;
    using System.Reflection;

    struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool IsField;
        public Type Type;
    }
}
