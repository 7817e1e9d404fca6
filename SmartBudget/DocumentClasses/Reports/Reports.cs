// Пространство имен отчетов по документам: его подключают FormTransferDocumets и LsDocument, типов в нем нет.
namespace LanvoNo.SmartBudget.DocumentClasses.Reports
{
}
