/*
 * Eight field kinds; Text is value 0, so a default-initialized field type reads as Text.
 */
namespace Raltalix.Core.Models;

public enum FieldType
{
    Text,
    Number,
    Money,
    Date,
    Checkbox,
    Select,
    Link,
    Person,
}
