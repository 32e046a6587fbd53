/*
 * Keeps byte payloads keyed by path in one shared list. AddData stores a payload only the first
 * time a path is seen. GetInfoTemplate and Contains scan the list in order, using ordinal string
 * equality.
 */
using System.Collections.Generic;
using MMLib;

namespace BELVOLOR {
    public class GridNavDataProvider : MMSingleton<GridNavDataProvider> {
        private List<GridNavData> m_InfoTemplateList = new List<GridNavData>();

        /// <summary>
        /// A repeated path is ignored, so the first bytes stored for a path stay. The array is kept
        /// by reference, not copied.
        /// </summary>
        public void AddData(string path, byte[] bytes) {
            if (Contains(path)) {
                return;
            }

            GridNavData _infoTemplate = new GridNavData();
            _infoTemplate.Path = path;
            _infoTemplate.Datas = bytes;

            m_InfoTemplateList.Add(_infoTemplate);
        }

        public GridNavData GetInfoTemplate(string path) {
            foreach (var _template in m_InfoTemplateList ) {
                if(_template.Path  ==  path ) {
                    return _template;
                }
            }
            return null;
        }

        public bool Contains(string path) {
            foreach (var _template in m_InfoTemplateList) {
                if (_template.Path == path) {
                    return true;
                }
            }
            return false;
        }
    }
}
