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
