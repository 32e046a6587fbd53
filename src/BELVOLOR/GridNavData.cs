/*
 * Pairs a path string with the raw bytes loaded for it.
 */
namespace BELVOLOR {
    public class GridNavData {
        public string Path;
        public byte[] Datas;
    }
}
