-- Замена SQL Server: состояние лицевого счета (плагин ExecLS, FormLsState, LsDocument).
--   DOCUMENT_LS_STATE — «документ» панели: таблица ls (orders 0 — LsDocument берет ее как ResolveAlias("0")) с полями
--       CACCOUNT (лицевой счет), DDATE (дата) и кнопкой «Вычислить» (BUTTON_CLASS); SAVE_OBJECT_METHOD —
--       exec LS_STATE_EVAL, его клиент выполняет после своего скрипта значений в SYS_TABLE (LsDocument.OnAction).
--   LS_STATE_EVAL -> dbo.ls_state_eval(): набор (objCode — код схемы грида) и строки состояния по DocBR_GetAcc.
--   LS_STATE_GRID — схема грида состояния (колонки GRID_COLUMN_CLASS, FIELD_DATA — колонки второго набора).
set search_path = dbo, public;

insert into dbo.s_objects (code, name, class) values
    ('DOCUMENT_LS_STATE', 'Состояние лицевого счета', dbo.obj_id('DOCUMENT_CLASS')),
    ('LS_STATE_GRID',     'Грид состояния лицевого счета', dbo.obj_id('DOCUMENT_CLASS'));
insert into dbo.doc_aliases (object, calias, orders, name, multirow, storage) values
    (dbo.obj_id('DOCUMENT_LS_STATE'), 'ls',   0, 'Лицевой счет', 0, 'doc_header'),
    (dbo.obj_id('LS_STATE_GRID'),     'rows', 1, 'Состояние',    1, 'doc_rows');
-- колонки грида в таблице строк: пустой шаблон грида (EDIT -1) читает их оттуда
alter table dbo.doc_rows add column baccount varchar(50), add column rospis numeric(18,2), add column limits numeric(18,2),
    add column rashod numeric(18,2), add column ostatok numeric(18,2);
insert into dbo.doc_fields (object, calias, field, title, ftype, dict, orders, width, def_value) values
    (dbo.obj_id('DOCUMENT_LS_STATE'), 'ls', 'caccount', 'Лицевой счет', 'DICT', 'DICTIONARY_PERSONAL_ACCOUNT', 1, 250,
     'select min(u.account) from dbo.s_user_account u where u.users = dbo.cur_uid()'),
    (dbo.obj_id('DOCUMENT_LS_STATE'), 'ls', 'ddate', 'На дату', 'DATE', null, 2, 120, 'current_date'),
    (dbo.obj_id('DOCUMENT_LS_STATE'), 'ls', 'calc', 'Вычислить', 'BUTTON', null, 3, 120, null),
    (dbo.obj_id('LS_STATE_GRID'), 'rows', 'kbk',      'КБК',            'TEXT',   null, 1, 180, null),
    (dbo.obj_id('LS_STATE_GRID'), 'rows', 'baccount', 'Балансовый счет', 'TEXT',  null, 2, 90,  null),
    (dbo.obj_id('LS_STATE_GRID'), 'rows', 'rospis',   'Роспись',        'NUMBER', null, 3, 110, null),
    (dbo.obj_id('LS_STATE_GRID'), 'rows', 'limits',   'Лимиты',         'NUMBER', null, 4, 110, null),
    (dbo.obj_id('LS_STATE_GRID'), 'rows', 'rashod',   'Кассовый расход', 'NUMBER', null, 5, 110, null),
    (dbo.obj_id('LS_STATE_GRID'), 'rows', 'ostatok',  'Остаток',        'NUMBER', null, 6, 110, null);
insert into dbo.object_var_values (link_up, property, users, value) values
    (dbo.obj_id('DOCUMENT_LS_STATE'), dbo.obj_id('SAVE_OBJECT_METHOD'), null, 'exec LS_STATE_EVAL');

-- Состояние счета CACCOUNT на DDATE из строк SYS_TABLE, записанных этим сеансом (строки затем удаляются)
create function dbo.ls_state_eval() returns setof refcursor language plpgsql as $$
declare
    r varchar := dbo.doc_rid('', 'DOCUMENT_LS_STATE'); c1 refcursor; c2 refcursor; d date;
begin
    create temp table if not exists "#ls_acc" (account2 int);
    delete from "#ls_acc";
    insert into "#ls_acc" select nullif(dbo.doc_staged(r, 'ls', null, 'CACCOUNT'), '')::int;
    d := coalesce(nullif(dbo.doc_staged(r, 'ls', null, 'DDATE'), '')::date, current_date);
    delete from dbo.sys_table s where s.rid = r and s.spid = pg_backend_pid();
    open c1 for select 'LS_STATE_GRID'::varchar as "objCode";
    return next c1;
    open c2 for select cast(g.kbk as varchar(50)) as "KBK", cast(g.baccount as varchar(50)) as "BACCOUNT",
                       cast(coalesce(g.rospis, 0) as numeric(18,2)) as "ROSPIS", cast(coalesce(g.limits, 0) as numeric(18,2)) as "LIMITS",
                       cast(g.rashod as numeric(18,2)) as "RASHOD", cast(g.ostatok as numeric(18,2)) as "OSTATOK"
                from dbo.docbr_getacc('DOCUMENTS_0401060', '#ls_acc', to_char(d, 'YYYY-MM-DD')) g;
    return next c2;
end $$;
