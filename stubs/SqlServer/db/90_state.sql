-- Замена SQL Server (stubs/SqlServer): рабочие даты, лицевой счет по умолчанию, состояние ЛС и исполнение БО.
--   [dbo].[WEB_GET_CUSTOMDATES]               -> dbo.web_get_customdates()     (DateTimeService.GetDateTime, DateManager)
--   set_val 'NASTR_RASH_DATE', 'DATE_VALUE'... -> schema.sql                   (DateTimeService.SetDateTime)
--   g_admin_users_groups @nFlagCode = 7       -> dbo.g_admin_users_groups()   (PersonalAccountService.SetDefaultAccount)
--   execute SET_TFD код, свойство, справочник, @nUser -> dbo.set_tfd()        (записи из #TMP_INS_LINKS/#TMP_DEL_LINKS)
--   v_DocBR, v_TDoc, v_Doclim, acc_bacc, DocBR_GetAcc                         (StateService: FormState, FormLsState)
-- Даты передаются строкой current_ГГГГММДД$begin_...$end_...$cded_0|1$list_N (разбор — DateTimeService.SetDateTime).
set search_path = dbo, public;

create function dbo.web_get_customdates() returns varchar language sql stable as $$
    select 'current_' || to_char(coalesce(dbo.get_val('NASTR_RASH_DATE', 'DATE_VALUE', 0)::date, current_date), 'YYYYMMDD')
        || '$begin_' || to_char(coalesce(dbo.get_val('NASTR_BEGIN_DATE', 'DATE_VALUE', 0)::date, current_date), 'YYYYMMDD')
        || '$end_' || to_char(coalesce(dbo.get_val('NASTR_END_DATE', 'DATE_VALUE', 0)::date, current_date), 'YYYYMMDD')
        || '$cded_' || coalesce(dbo.get_val('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', 0), '0')
        || '$list_' || coalesce(dbo.get_val('NASTR_SHOW_DOC_SPISOK', 'CASE_VALUE', 0), '0')
$$;

-- Пользователи и группы; флаг 7 — пользователи (uid, логин)
create function dbo.g_admin_users_groups(nflagcode int default 7) returns table(uid int, name varchar, fullname varchar)
language sql stable as $$
    select u.uid, u.loginame, u.name from dbo.s_users u order by u.uid
$$;

-- Записи значения свойства пользователя: удалить #TMP_DEL_LINKS, добавить #TMP_INS_LINKS
-- (значение по умолчанию одно: новая запись заменяет прежние)
create function dbo.set_tfd(code varchar, prop varchar, dict varchar, nuser int) returns void language plpgsql as $$
declare
    v int;
begin
    if (select count(*) from dbo.s_objects where s_objects.code = set_tfd.dict) = 0 then
        raise exception 'Справочник % не найден', dict;
    end if;
    v := (dbo.val_row(code, prop, nuser)).link;
    if v is null or (select users from dbo.object_var_values where link = v) is distinct from nuser then
        insert into dbo.object_var_values (link_up, property, users, value)
        values (dbo.obj_id(code), dbo.prop_id(prop), nuser, '') returning link into v;
    end if;
    delete from dbo.object_var_records r where r.link_up = v and r.record in (select record from "#tmp_del_links");
    if exists (select 1 from "#tmp_ins_links") then
        delete from dbo.object_var_records r where r.link_up = v;
        insert into dbo.object_var_records (link_up, record) select v, record from "#tmp_ins_links";
    end if;
end $$;

-- ---------- Исполнение БО: роспись, предельные объемы, черновики, балансовые счета ----------
insert into dbo.s_objects (code, name, class) values
    ('DOCUMENTS_7700248', 'Бюджетная роспись', dbo.obj_id('DOCUMENT_GZ_CLASS')),
    ('DOCUMENTS_7703077', 'Лимиты бюджетных обязательств', dbo.obj_id('DOCUMENT_GZ_CLASS'));
insert into dbo.acc_bacc (account, baccount) values (101, '40201'), (102, '40201');
insert into dbo.doc_header (object, numdoc, date_doc, summa, account, kbk, nazn, state, users) values
    (dbo.obj_id('DOCUMENTS_7700248'), 'Р-1', '2024-01-09', 150000.00, 101, 720, 'Роспись на 2024 год', 2, 1),
    (dbo.obj_id('DOCUMENTS_7700248'), 'Р-2', '2024-01-09', 400000.00, 101, 721, 'Роспись на 2024 год', 2, 1),
    (dbo.obj_id('DOCUMENTS_7703077'), 'Л-1', '2024-01-10', 120000.00, 101, 720, 'Лимиты на 2024 год', 2, 1),
    (dbo.obj_id('DOCUMENTS_7703077'), 'Л-2', '2024-01-10', 300000.00, 101, 721, 'Лимиты на 2024 год', 2, 1);

-- Проведенные документы с разрядами КБК (код КБК — account справочника DICTIONARY_KBK)
create view dbo.v_docbr as
    select h.link, h.object, h.date_doc as date, h.account as account2, null::int as corr2, b.baccount, h.summa,
           k.account as kbk, substr(k.account, 1, 3) as dep, substr(k.account, 4, 4) as div, substr(k.account, 8, 7) as tgt,
           substr(k.account, 15, 3) as exp, substr(k.account, 18, 3) as item, null::varchar as add_bk
      from dbo.doc_header h left join dbo.s_account k on k.link = h.kbk left join dbo.acc_bacc b on b.account = h.account
     where h.state >= 2;
create view dbo.v_doclim as select * from dbo.v_docbr;
-- Черновики (классы DOCUMENTS_T*): документы, еще не проведенные
create view dbo.v_tdoc as
    select h.link, h.object, h.date_doc as date, h.account as account2, null::int as corr2, null::varchar as baccount, h.summa
      from dbo.doc_header h where h.state < 2;

-- Исполнение по счетам из таблицы ccorracc (CORR2, ACCOUNT2, BACCOUNT) на дату: роспись, лимиты, кассовый расход
create function dbo.docbr_getacc(cobjcode varchar, ccorracc varchar, cenddate varchar, nexcllink int default 0, nperiod int default 0)
returns table(account2 int, baccount varchar, kbk varchar, rospis numeric, limits numeric, rashod numeric, ostatok numeric)
language plpgsql as $$
#variable_conflict use_column
begin
    create temp table if not exists "#acc" (account2 numeric);
    delete from "#acc";
    execute format('insert into "#acc" select account2 from %I', lower(ccorracc));
    return query
    select v.account2, max(v.baccount)::varchar, v.kbk::varchar,
           sum(v.summa) filter (where v.object = dbo.obj_id('DOCUMENTS_7700248')),
           sum(v.summa) filter (where v.object = dbo.obj_id('DOCUMENTS_7703077')),
           coalesce(sum(v.summa) filter (where v.object = dbo.obj_id(cobjcode)), 0),
           coalesce(sum(v.summa) filter (where v.object = dbo.obj_id('DOCUMENTS_7703077')), 0)
             - coalesce(sum(v.summa) filter (where v.object = dbo.obj_id(cobjcode)), 0)
      from dbo.v_docbr v
     where v.account2 in (select a.account2 from "#acc" a) and v.date <= cenddate::date and v.link <> nexcllink
     group by v.account2, v.kbk order by v.kbk;
end $$;
