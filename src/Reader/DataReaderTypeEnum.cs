/*
 * Selects whether clsDataReader reads a database query, a text file, or neither yet.
 */
namespace DaldaTra.DataReader
{
    public enum DataReaderTypeEnum { DatabaseReader = 0, FileReader = 1, None = 2 };
}
