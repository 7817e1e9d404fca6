using System.Windows.Forms;


using KSCommon.Services;
using Infragistics.Win;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// PropertyDescription layout used here: [1] is the property code, [3] is non-empty for a user
    /// property, [4] is "1" when reset for all users is allowed. Subclasses may use further items.
    /// </summary>
    public abstract class DocPropertyBase : IDocumentProperty, IGetable, ILoadResult
    {
        private string[] m_propDescription;
        private ServerResult m_loadResult;
        /// <summary>
        /// One flag backs both PropertyChanged and DataChanged.
        /// </summary>
        protected bool m_dataHasChanged;
        
        protected string m_propValue = "";

        #region Abstract functions
        //función protegida abstracta
        protected abstract void CalcPropertyValue();

        public abstract ServerResult GetFromWebService(KSSmartService service);

        public abstract void ShowEditForm();

        public abstract ServerResult ResetUserProperty();

        public abstract ServerResult ResetAll();
        #endregion
        #region Construction
        /// <summary>
        /// The setter calls the override of CalcPropertyValue before the derived constructor body
        /// runs. Overrides must not rely on fields that the derived constructor assigns.
        /// </summary>
        protected DocPropertyBase(string[] propDesc)
        {
            PropertyDescription = propDesc;
        }
        #endregion
        #region Properties
        /// <summary>
        /// La propiedad en formato cadena
        /// </summary>
        public string DisplayValue
        {
            // Recomputed on every read, so the display follows any edits to the description array.
            get
            {
                //calcular el valor de la propiedad de PropertyDescription
                CalcPropertyValue();
                return m_propValue;
            }

        }

        /// <summary>
        /// Indica si es o no una propiedad de usuario
        /// </summary>
        public bool IsUserProperty
        {
            get { return (PropertyDescription[3]) != ""; }
        }

        public bool AllowResetAll
        {
            get { return (PropertyDescription[4] == "1"); }
        }

        public bool PropertyChanged
        {
            get { return m_dataHasChanged; }
        }

        /// <summary>
        /// El código de la propiedad
        /// </summary>
        public string PropertyCode
        {
            get { return PropertyDescription[1]; }
        }

        /// <summary>
        /// El objeto que contiene toda la información de la propiedad
        /// </summary>
        public string[] PropertyDescription
        {
            get
            {
                return m_propDescription;
            }
            protected set
            {
                m_propDescription = value;
                CalcPropertyValue();
            }
        }

        /// <summary>
        /// Indica si los datos de la propiedad han cambiado
        /// </summary>
        public bool DataChanged
        {
            get { return m_dataHasChanged; }
        }

        public ServerResult LoadResult
        {
            get { return m_loadResult; }
            set { m_loadResult = value; }
        }

        #endregion
    }
}
