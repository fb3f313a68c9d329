/*
 * Chooses between a delimited and a fixed-width text source file layout.
 */
namespace DaldaTra.SQL
{
    public enum DatastoreTypeEnum { TextDelimited = 0, TextFixedWidth = 1 };
}
