// Stand-in for the SubSonic ORM: the attributes that map entity classes to tables and columns.
using System;

namespace SubSonic.SqlGeneration.Schema
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SubSonicTableNameOverrideAttribute : Attribute
    {
        public SubSonicTableNameOverrideAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SubSonicPrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SubSonicStringLengthAttribute : Attribute
    {
        public SubSonicStringLengthAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SubSonicNullStringAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SubSonicIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SubSonicDefaultSettingAttribute : Attribute
    {
        public SubSonicDefaultSettingAttribute(object defaultSetting)
        {
            DefaultSetting = defaultSetting;
        }

        public object DefaultSetting { get; private set; }
    }
}
