-- Замена SQL Server: форма документа (редактор). Загружается после 60_documents.sql (виды, EDIT, CHECK, SAVE, SAVE_DOC,
-- SYS_TABLE_DELETE, GET_DOC_LIST для справочников — там же).
--   Панели формы документа (place = edit): сохранение на сервере (SaveOtherOrganisation), сохранение с закрытием
--   (ExecuteDocument) у всех видов.
--   Первоисточник DOCUMENTS_X401002_SHOW (EditInitialForm из журнала платежных поручений): шапка платежного поручения,
--   новый документ — по отмеченным (GetDocumentValues в режиме initialMode, #TMP_LOOK_PLAT).
--   Плагины формы документа: сохранение на сервере с закрытием (AddDocSave — платежное поручение, EditDocSave — заявка),
--   в заявке — реестр оснований по обоснованию (AddDocAlias, EditDocAlias, DelDocAlias: таблица 3, ключ NAME = NOTE шапки,
--   BDATE = DATE_DOC), количество во всех строках (bStringfDS), реквизиты поставщика (SetAddAttr: BOSS, BUH_FIO шапки),
--   основания в спецификацию (MoveCandidates), новое платежное поручение в окне (Form_doc); в журнале платежных
--   поручений — документ в отдельном окне (NewChildNodeDocument).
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

-- реквизиты поставщика заявки (SetAddAttr пишет их в одноименные поля шапки)
alter table dbo.doc_header add column boss varchar(254), add column buh_fio varchar(254);
insert into dbo.doc_fields (object, calias, field, title, ftype, orders, len, width) values
    (dbo.obj_id('DOCUMENTS_GOS_NEED'), 'doc', 'BOSS',    'Руководитель поставщика',       'TEXT', 9,  254, 250),
    (dbo.obj_id('DOCUMENTS_GOS_NEED'), 'doc', 'BUH_FIO', 'Главный бухгалтер поставщика', 'TEXT', 10, 254, 250);

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENTS_0401060',  'edit', 'BUTTON_ADD_SAVE',   'Сохранить на сервере и закрыть', 'SmartBudget.AddDocSave',  null, 2, null, 'BUTTON', 6),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_EDIT_SAVE',  'Сохранить на сервере и закрыть', 'SmartBudget.EditDocSave', null, 2, null, 'BUTTON', 6),
    ('DOCUMENTS_GOS_NEED', 'edit', 'POPUP_ALIAS',       'Реестр оснований', null, null, 0, null, 'POPUP', 13),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_ALIAS_ADD',  'Добавить обоснование в основания', 'SmartBudget.AddDocAlias(3,NAME,NOTE,BDATE,DATE_DOC,NROW)',  null, 2, 'POPUP_ALIAS', 'BUTTON', 14),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_ALIAS_EDIT', 'Обновить основание по обоснованию', 'SmartBudget.EditDocAlias(3,NAME,NOTE,BDATE,DATE_DOC,NROW)', null, 2, 'POPUP_ALIAS', 'BUTTON', 15),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_ALIAS_DEL',  'Удалить основание по обоснованию',  'SmartBudget.DelDocAlias(3,NAME,NOTE)',                      null, 2, 'POPUP_ALIAS', 'BUTTON', 16),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_KOL_ALL',    'Количество 1 во всех строках',      'SmartBudget.bStringfDS(2,KOL,1)',        null, 2, null, 'BUTTON', 17),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_CORR_ATTR',  'Реквизиты поставщика',              'SmartBudget.SetAddAttr(CORR,1)',         null, 2, null, 'BUTTON', 18),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_BASIS_SPEC', 'Основания в спецификацию',          'SmartBudget.MoveCandidates(3,2)',        null, 2, null, 'BUTTON', 19),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_NEW_PAYMENT','Новое платежное поручение',         'SmartBudget.Form_doc(DOCUMENTS_0401060)', null, 0, null, 'BUTTON', 20),
    ('DOCUMENTS_0401060',  'list', 'BUTTON_CHILD_NODE', 'Открыть в отдельном окне',          'SmartBudget.NewChildNodeDocument',       null, 0, null, 'BUTTON', 17);
