-- Замена SQL Server: передача и удаление первичных документов из их журнала.
-- Загружается после 77_ede2.sql; кнопка «Передать на сервер» этого журнала — в 71_sign_client.sql. Строки s_menu — как в 60_documents.sql (menu = код вида, place = list).
-- Передача на сервер (TransferToServer -> Document.SaveToServer): файл — AddPrimaryDocument в uploads/<логин>/,
-- запись — SaveDocument (шапка doc_header: FILENAME, NOTE, DATE, PATH, LINK_DOC); удаление — RemovePrimaryDocuments.
set search_path = dbo, public;

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'list', 'BUTTON_DELETE',   'Удалить документы',  'SmartBudget.DeleteDocuments',  null, 4, null, 'BUTTON', 6);
