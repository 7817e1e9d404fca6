using System.Windows.Forms;


using KSCommon.Services;
using Infragistics.Win;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.Settings
{
    public abstract class DocPropertyBase : IDocumentProperty, IGetable, ILoadResult
    {
        private string[] m_propDescription;
        private ServerResult m_loadResult;
        protected bool m_dataHasChanged;
        
        protected string m_propValue = "";

        #region Abstract functions
        //защищенная абстрактная функция
        protected abstract void CalcPropertyValue();

        public abstract ServerResult GetFromWebService(KSSmartService service);

        public abstract void ShowEditForm();

        public abstract ServerResult ResetUserProperty();

        public abstract ServerResult ResetAll();
        #endregion
        #region Construction
        protected DocPropertyBase(string[] propDesc)
        {
            PropertyDescription = propDesc;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Значение свойства в виде строки
        /// </summary>
        public string DisplayValue
        {
            get
            {
                //вычисляем значение свойства по PropertyDescription
                CalcPropertyValue();
                return m_propValue;
            }

        }

        /// <summary>
        /// Признак пользовательского свойства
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
        /// Код свойства
        /// </summary>
        public string PropertyCode
        {
            get { return PropertyDescription[1]; }
        }

        /// <summary>
        /// Массив со всеми данными свойства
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
        /// Признак, что данные свойства изменились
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
