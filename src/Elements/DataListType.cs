/*
 * Enumerates four data list kinds: three receiving variants and one pick list.
 */
namespace Pelviria.Elements
{
    public enum DataListType
    {
        ReceiveDataList,
        ReceivePODataList,
        ReceiveNoPODataList,
        PickDataList
    }
}
