using System;
using Newtonsoft.Json;

/// <summary>
/// Reads enums from the balancing files without failing on data: a name matches case-insensitively,
/// a number or a numeric string gives that value, and anything unknown gives the first value of
/// the enum (null for a nullable enum). Written as the name.
/// </summary>
public class TolerantEnumConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
        return type.IsEnum;
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        Type underlyingType = Nullable.GetUnderlyingType(objectType);
        bool isNullable = underlyingType != null;
        Type enumType = isNullable ? underlyingType : objectType;

        if (reader.TokenType == JsonToken.String)
        {
            string text = ((string)reader.Value).Trim();
            foreach (string name in Enum.GetNames(enumType))
            {
                if (string.Equals(name, text, StringComparison.OrdinalIgnoreCase))
                {
                    return Enum.Parse(enumType, name);
                }
            }

            long number;
            if (long.TryParse(text, out number) && Enum.IsDefined(enumType, Enum.ToObject(enumType, number)))
            {
                return Enum.ToObject(enumType, number);
            }
        }
        else if (reader.TokenType == JsonToken.Integer)
        {
            object value = Enum.ToObject(enumType, Convert.ToInt64(reader.Value));
            if (Enum.IsDefined(enumType, value))
            {
                return value;
            }
        }

        if (isNullable)
        {
            return null;
        }

        Array values = Enum.GetValues(enumType);
        return values.Length > 0 ? values.GetValue(0) : Activator.CreateInstance(enumType);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }
        writer.WriteValue(value.ToString());
    }
}
