-- Замена SQL Server: кнопки журналов для ЭОД, считывателя, первичных документов и печати документа.
-- Загружается после 75_ede.sql. Строки s_menu — как в 60_documents.sql (menu = код вида, place = list).
set search_path = dbo, public;

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders)
select d.code, 'list', t.obj_code, t.title, t.plugin, null, t.access, null, 'BUTTON', t.orders
from (values ('DOCUMENTS_0401060'), ('DOCUMENTS_GOS_NEED')) d(code)
cross join (values
    ('BUTTON_PRINT_DOC',  'Печать документов',           'SmartBudget.PrintDocument',       0, 20),
    ('BUTTON_PRIMARY',    'Первичные документы',         'SmartBudget.ViewPrimaryDocument', 0, 21)
) t(obj_code, title, plugin, access, orders);

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENTS_0401060', 'list', 'BUTTON_EDE_LOAD', 'Прием ЭОД',                 'SmartBudget.EDELoadDocument', null, 2, null, 'BUTTON', 22),
    ('DOCUMENTS_0401060', 'list', 'BUTTON_SCANNER',  'Ввод с АПС-Ридера',         'SmartBudget.ScannerInput',    null, 2, null, 'BUTTON', 23),
    ('DOCUMENTS_0401060', 'list', 'BUTTON_EOD_TXT',  'Выгрузка в ЭОД',            'SmartBudget.GetEodFileTxt',   null, 0, null, 'BUTTON', 24),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'list', 'BUTTON_ADD_PRIMARY', 'Добавить первичные документы', 'SmartBudget.AddMultiPrimary', null, 2, null, 'BUTTON', 1),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'list', 'BUTTON_VIEW_PRIMARY', 'Просмотр',                 'SmartBudget.ViewPrimaryDocument', null, 0, null, 'BUTTON', 2),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'list', 'BUTTON_REFRESH',      'Обновить список',          'SmartBudget.GetServerDocumentsList', null, 0, null, 'BUTTON', 3);
