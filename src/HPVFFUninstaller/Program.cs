/*
 * Enumerates every SVS layer into a list of svsLayer records and closes the search. Then, for each
 * layer whose name contains "Firefox", it deactivates the layer if active, deletes it and prints
 * each outcome to the console.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SVS;

namespace HPVFFUninstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            Virtualization svs = new Virtualization();
            List<svsLayer> layers = new List<svsLayer>();
            StringBuilder guid;

            //FIND ALL SVS LAYERS
            int result = svs.FSL2FindFirstLayer(ref svs.fslFind, out guid, false);
            // Any code other than ERROR_SUCCESS ends the enumeration, including the first call's
            // result when no layer exists.
            while (result == Virtualization.ERROR_SUCCESS)
            {
                svs.FSL2GetLayerInfo(guid.ToString(), svs.pInfo);
                layers.Add(new svsLayer(guid.ToString(), svs.pInfo.name, svs.pInfo.dwLayerType.ToString(), svs.pInfo.active != 0, svs.pInfo.activeOnStart != 0));
                result = svs.FSL2FindNextLayer(ref svs.fslFind, out guid);
            }
            svs.FSL2FindCloseLayer(ref svs.fslFind);

            //DEACTIVATE AND DELETE THE FIREFOX LAYERS
            foreach (svsLayer layer in layers)
            {
                // Case-insensitive substring match, so "Mozilla Firefox" and "firefox" pass and
                // "Office" is skipped.
                if (layer.layerName.IndexOf("Firefox", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                if (layer.isActive)
                    Console.WriteLine(layer.layerName + ": " + layer.changeStatus());
                // Deletion is attempted for active and inactive matches alike; a failure prints
                // the numeric code instead of "deleted".
                result = svs.FSL2DeleteLayer(layer.GUID, true);
                Console.WriteLine(layer.layerName + ": " + (result == Virtualization.ERROR_SUCCESS ? "deleted" : result.ToString()));
            }
            svs.Dispose();
        }
    }
}
