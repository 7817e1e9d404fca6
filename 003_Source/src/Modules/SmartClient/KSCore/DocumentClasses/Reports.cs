// Пространство имен отчетов документов: его подключают LsDocument и FormTransferDocumets, типов из него они не берут.
namespace LanvoNo.SmartBudget.DocumentClasses.Reports
{
}
