-- Замена SQL Server: форма документа (редактор). Загружается после 60_documents.sql (виды, EDIT, CHECK, SAVE, SAVE_DOC,
-- SYS_TABLE_DELETE, GET_DOC_LIST для справочников — там же).
--   Панели формы документа (place = edit): сохранение на сервере (SaveOtherOrganisation), сохранение с закрытием
--   (ExecuteDocument) у всех видов.
--   Первоисточник DOCUMENTS_X401002_SHOW (EditInitialForm из журнала платежных поручений): шапка платежного поручения,
--   новый документ — по отмеченным (GetDocumentValues в режиме initialMode, #TMP_LOOK_PLAT).
set search_path = dbo, public;

insert into dbo.s_objects (code, name, class) values
    ('DOCUMENTS_X401002_SHOW', 'Первоисточник платежного поручения', dbo.obj_id('DOCUMENT_CLASS'))
on conflict (code) do nothing;
insert into dbo.doc_aliases (object, calias, orders, name, multirow, required, storage) values
    (dbo.obj_id('DOCUMENTS_X401002_SHOW'), 'doc', 1, 'Первоисточник', 0, 0, 'doc_header');
insert into dbo.doc_fields (object, calias, field, title, ftype, dict, orders, list_orders, select_orders, required, read_only, len, prec, width, def_value)
select dbo.obj_id('DOCUMENTS_X401002_SHOW'), f.calias, f.field, f.title, f.ftype, f.dict, f.orders, f.list_orders, f.select_orders,
       f.required, f.read_only, f.len, f.prec, f.width, replace(f.def_value, 'DOCUMENTS_0401060', 'DOCUMENTS_X401002_SHOW')
from dbo.doc_fields f where f.object = dbo.obj_id('DOCUMENTS_0401060');

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders)
select d.code, 'edit', t.obj_code, t.title, t.plugin, null, t.access, null, 'BUTTON', t.orders
from (values ('DOCUMENTS_0401060'), ('DOCUMENTS_GOS_NEED'), ('DOCUMENTS_X401002_SHOW')) d(code)
cross join (values
    ('BUTTON_SAVE_SERVER', 'Сохранить на сервере', 'SmartBudget.SaveOtherOrganisation', 2, 4),
    ('BUTTON_EXECUTE',     'Сохранить и закрыть',  'SmartBudget.ExecuteDocument',       2, 5)
) t(obj_code, title, plugin, access, orders);

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENTS_X401002_SHOW', 'edit', 'BUTTON_CLOSE', 'Закрыть', 'SmartBudget.CloseDocument', null, 0, null, 'BUTTON', 9),
    ('DOCUMENTS_0401060', 'list', 'BUTTON_INITIAL', 'Первоисточник по отмеченным', 'SmartBudget.EditInitialForm', null, 2, null, 'BUTTON', 16);
