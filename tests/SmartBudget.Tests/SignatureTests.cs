using System;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinGrid;
using LanvoNo.SmartBudget.Forms;
using Xunit;
using static SmartBudget.Tests.ActionsTests;

namespace SmartBudget.Tests
{
    /// <summary>ЭЦП из журнала: FormCrypto через плагин SignDocumentList и заглушку XCrypt10.ocx.</summary>
    public class SignatureTests
    {
        [Fact]
        public void SignDocumentListSignsSavedDocumentShowsProtocolAndIsRefusedWhenSigningIsOff()
        {
            Environment.SetEnvironmentVariable("SB_CRYPTO_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sb-crypto-actions"));
            FormDocList form = Open("DOCUMENTS_0401060");
            Check(form, "802");
            string html = null;
            Reloading(form, () => Dialogs(() => Click(form, "BUTTON_SIGN"),
                d =>
                {
                    WaitFor(() => Field<UltraButton>(d, "ubSign").Enabled && Field<UltraGrid>(d, "ultraGrid").DataSource != null);
                    Field<UltraButton>(d, "ubSign").PerformClick();
                },
                d => { html = ((FormPrint)d).Html; d.Close(); },
                d =>
                {
                    WaitFor(() => Field<UltraGrid>(d, "ultraGrid").Rows.Count == 1);
                    Assert.Equal("SmartBudget", Field<UltraGrid>(d, "ultraGrid").Rows[0].Cells["Подписал"].Text);
                    d.Close();
                }));
            Assert.Contains("802", html);
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from sign_signatures where doc_code = 'DOCUMENTS_0401060' and doc_link = 802")));

            Scalar("update object_var_values set value = '0' where link_up = dbo.obj_id('NASTR_USE_EDS')");
            try
            {
                Check(form, "802");
                Dialogs(() => Click(form, "BUTTON_SIGN"), d =>
                {
                    WaitFor(() => Field<UltraGrid>(d, "ultraGrid").Rows.Count == 1);
                    Assert.False(Field<UltraButton>(d, "ubSign").Enabled);
                    d.Close();
                });
            }
            finally
            {
                Scalar("update object_var_values set value = '1' where link_up = dbo.obj_id('NASTR_USE_EDS')");
                Scalar("delete from sign_signatures where doc_link = 802");
            }
            form.Close();
        }
    }
}
