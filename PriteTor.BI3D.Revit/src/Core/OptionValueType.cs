/*
 * Lists the four value kinds an option can take: string, boolean, number and select.
 */
namespace PriteTor.BI3D.Revit.Core
{
    enum OptionValueType
    {
        STRING,
        BOOLEAN,
        NUMBER,
        SELECT
    }
}
