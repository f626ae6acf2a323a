/*
 * Represents one virtualization layer by its GUID, name, type and activation flags, and toggles
 * the layer's active state through Virtualization. Each toggle builds a new Virtualization, which
 * loads and initializes the library, then makes a single call and disposes the instance again.
 */
using SVS;

namespace SVS
{
    public class svsLayer
    {
        private string _GUID;
        private string _layerName;
        private string _type;
        private bool _isActive;
        private bool _isAutoStart;
        public svsLayer(string GUID, string layerName, string type, bool isActive, bool isAutoStart)
        {
            this.GUID = GUID;
            this.layerName = layerName;
            this.type = type;
            this.isActive = isActive;
            this.isAutoStart = isAutoStart;
        }

        public svsLayer()
        {
        }
        public string GUID
        {
            get
            {
                return _GUID;
            }
            set
            {
                _GUID = value;
            }
        }

        public string layerName
        {
            get
            {
                return _layerName;
            }
            set
            {
                _layerName = value;
            }
        }
        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        public bool isActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
            }
        }
        public bool isAutoStart
        {
            get
            {
                return _isAutoStart;
            }
            set
            {
                _isAutoStart = value;
            }
        }
        /// <summary>
        /// changeStatus returns "active" or "deactive" and flips isActive only when the native call
        /// returns ERROR_SUCCESS. On any other result the flag is left unchanged and an error
        /// string is returned. Exceptions thrown by the Virtualization constructor propagate to the
        /// caller.
        /// </summary>
        public string changeStatus()
        {
            if (this.isActive)
            {
                if (this.deactivateLayer())
                {
                    this.isActive = false;
                    return "deactive";
                }
            }
            else
            {
                if (this.activateLayer())
                {
                    this.isActive = true;
                    return "active";
                }

            }
            return "error couldn't change layer status";
        }
        private bool activateLayer()
        {
            // A fresh instance is created on every call, so the library is loaded, initialized and
            // freed each time.
            Virtualization svs = new Virtualization();
            int result = svs.FSL2ActivateLayer(this.GUID, false);
            svs.Dispose();
            return result == Virtualization.ERROR_SUCCESS;
        }
        private bool deactivateLayer()
        {
            Virtualization svs = new Virtualization();
            // The force argument is false, and the GUID is passed as stored. A return value of 0
            // counts as success.
            int result = svs.FSL2DeactivateLayer(this.GUID, false);
            svs.Dispose();
            return result == Virtualization.ERROR_SUCCESS;
        }

    }
}
