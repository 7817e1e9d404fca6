/*
 * Drives a form's status bar: the status panel text and a progress panel, which is either filled
 * by the caller or animated by a timer. StartProgress resets the bar and, in the animated mode,
 * starts a 200 ms timer. Each tick advances the bar, and if a busy-check delegate was given and
 * reports the form idle, the tick switches progress off itself. Turning ShowProgress off is the
 * one path into StopProgress, which stops the timer, clears the bar and restores the status text
 * unless the caller asked to keep it. All panel access goes through GetPanel, so a missing or
 * disposed bar is ignored.
 */
using System;
using System.Windows.Forms;
using Infragistics.Win.UltraWinStatusBar;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.KSCommon
{
    /// <summary>
    /// Строка состояния формы: панели status, progress и period; ход длительной операции.
    /// </summary>
    public class StatusBarManager
    {
        #region Делегаты

        /// <summary>
        /// Проверка занятости формы
        /// </summary>
        public delegate bool checkDelegate();

        #endregion

        #region Константы

        private const string StatusPanel = "status";
        private const string ProgressPanel = "progress";
        private const int ProgressMaximum = 100;
        private const int ProgressStep = 5;

        #endregion

        #region Поля

        private readonly UltraStatusBar m_statusBar;
        /// <summary>
        /// Optional; when null the timer never stops on its own, and progress ends only when
        /// ShowProgress is set to false.
        /// </summary>
        private readonly checkDelegate m_isBusy;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and may touch the status bar
        /// directly.
        /// </summary>
        private readonly Timer m_timer = new Timer();
        private bool m_showProgress;
        private bool m_keepStatus;
        private int m_value;

        #endregion

        #region Конструкторы

        public StatusBarManager(UltraStatusBar statusBar) : this(statusBar, null)
        {
        }

        public StatusBarManager(UltraStatusBar statusBar, checkDelegate isBusy)
        {
            m_statusBar = statusBar;
            m_isBusy = isBusy;
            // At 200 ms per tick and 5 per step, one sweep from 0 to 100 takes about four seconds.
            m_timer.Interval = 200;
            m_timer.Tick += TimerTick;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Показывается ход операции
        /// </summary>
        public bool ShowProgress
        {
            get { return m_showProgress; }
            set
            {
                m_showProgress = value;
                // Setting true only raises the flag; the bar itself is set up by StartProgress.
                if (!value)
                    StopProgress();
            }
        }

        #endregion

        #region Ход операции

        /// <summary>
        /// Начало длительной операции
        /// </summary>
        /// <param name="text">Текст операции</param>
        /// <param name="stepped">Ход задается вызывающим (иначе бегущий индикатор)</param>
        public void StartProgress(string text, bool stepped)
        {
            StartProgress(text, stepped, false);
        }

        /// <summary>
        /// Начало длительной операции
        /// </summary>
        /// <param name="text">Текст операции</param>
        /// <param name="stepped">Ход задается вызывающим (иначе бегущий индикатор)</param>
        /// <param name="keepStatus">Не менять текст панели состояния</param>
        public void StartProgress(string text, bool stepped, bool keepStatus)
        {
            // The field is set directly rather than through the setter, and m_keepStatus is
            // remembered for StopProgress.
            m_showProgress = true;
            m_keepStatus = keepStatus;
            m_value = 0;
            try
            {
                if (!keepStatus)
                    SetText(StatusPanel, text);
                UltraStatusPanel panel = GetPanel(ProgressPanel);
                if (panel != null)
                {
                    panel.ProgressBarInfo.Maximum = ProgressMaximum;
                    panel.ProgressBarInfo.Value = 0;
                    // The label carries the operation text even when keepStatus leaves the status
                    // panel unchanged.
                    panel.ProgressBarInfo.Label = text;
                }
                // In stepped mode the timer is not started, so this class does not move the bar
                // itself.
                if (!stepped)
                    m_timer.Start();
            }
            catch (Exception ex)
            {
                // Display errors are only logged, so a failure to draw progress does not interrupt
                // the operation being reported.
                ClientLogger.Error("Ошибка отображения хода операции", ex);
            }
        }

        private void StopProgress()
        {
            // The timer is stopped before the panels are touched, so a failure below cannot leave
            // it ticking.
            m_timer.Stop();
            try
            {
                UltraStatusPanel panel = GetPanel(ProgressPanel);
                if (panel != null)
                {
                    panel.ProgressBarInfo.Value = 0;
                    panel.ProgressBarInfo.Label = "";
                }
                // Restores "Готово" only if StartProgress was allowed to replace the status text.
                if (!m_keepStatus)
                    SetText(StatusPanel, "Готово");
            }
            catch (Exception ex)
            {
                ClientLogger.Error("Ошибка отображения хода операции", ex);
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // A tick that arrives after progress was switched off does nothing.
            if (!m_showProgress)
                return;
            // When the busy check reports the form is no longer busy, progress is switched off
            // through the property, which also stops the timer.
            if (m_isBusy != null && !m_isBusy())
            {
                ShowProgress = false;
                return;
            }
            UltraStatusPanel panel = GetPanel(ProgressPanel);
            if (panel == null)
                return;
            // Wraps modulo 101 so the value stays within 0..100: from 100 the next step gives 105
            // % 101 = 4, then 9, 14 and so on.
            m_value = (m_value + ProgressStep) % (ProgressMaximum + 1);
            panel.ProgressBarInfo.Value = m_value;
        }

        #endregion

        #region Вспомогательные

        private void SetText(string key, string text)
        {
            UltraStatusPanel panel = GetPanel(key);
            if (panel != null)
                panel.Text = text;
        }

        private UltraStatusPanel GetPanel(string key)
        {
            // Returns null when the bar is absent, disposed or lacks the key, letting callers skip
            // the update instead of throwing.
            if (m_statusBar == null || m_statusBar.IsDisposed || m_statusBar.Panels.IndexOf(key) < 0)
                return null;
            return m_statusBar.Panels[key];
        }

        #endregion
    }
}
