/*
 * Holds the per-resolution D, N and optional W tables parsed from cameras.json; the maximum frame
 * rate is D divided by N, and the supported sizes are the union of the tables' keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace PeltaLor
{
    public class ResolutionConfig
    {
        public Dictionary<CameraResolution, int> dTable; // D参数表
        public Dictionary<CameraResolution, int> nTable; // N参数表
        public Dictionary<CameraResolution, int> wTable; // W参数表（可能为null）

        public ResolutionConfig()
        {
            this.dTable = null;
            this.nTable = null;
            this.wTable = null;
        }

        /// <summary>
        /// 获取最大帧率
        /// </summary>
        public int GetMaxFps(CameraResolution resolution)
        {
            if (dTable == null || nTable == null)
            {
                return 0;
            }
            if (!dTable.ContainsKey(resolution) ||
                !nTable.ContainsKey(resolution))
            {
                return 0;
            }

            if (nTable[resolution] == 0)
            {
                return 0;
            }

            // Integer division: D 60 and N 2 give 30, D 25 and N 2 give 12; a missing table, a
            // missing key or an N of 0 gives 0.
            return dTable[resolution] / nTable[resolution];
        }

        /// <summary>
        /// 获取当前可用的所有分辨率（D、N、W表合并，每个只出现一次）
        /// </summary>
        public List<CameraResolution> GetAllResolutions()
        {
            if (dTable == null || nTable == null)
            {
                return new List<CameraResolution>();
            }
            var allResolutions = new List<CameraResolution>();
            allResolutions.AddRange(dTable.Keys);
            allResolutions.AddRange(nTable.Keys);
            if (wTable != null)
                allResolutions.AddRange(wTable.Keys);

            // Distinct keeps the first occurrence, so D keys come first, then new N keys, then new
            // W keys.
            return allResolutions.Distinct().ToList();
        }

    }
    
}
