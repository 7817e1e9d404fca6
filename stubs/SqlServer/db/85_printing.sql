-- Замена SQL Server (stubs/SqlServer): объекты печати и доступа к отчетам.
-- Загружается после 80_reports.sql. Соглашение о процедурах — в начале schema.sql.
--   ReportService.GetUserSqueryAccess -> select dbo.squery_access(@gate, @login)   (1 — отчет доступен)
--   ReportService.GetDocType          -> exec GET_DOC_TYPE @code                   (отчет печати вида документа)
--   панель формы отчета               -> GET_DOC_MENU 'REPORT_MENU', 'report'      (s_menu)
set search_path = dbo, public;

insert into s_objects (code, name, class) values
    ('PRINT_SQUERY', 'Отчет печати вида документа (код переменной отчета)', obj_id('PROPERTY_CLASS'))
on conflict (code) do nothing;

-- Права пользователя login на отчет узла навигатора ngate: бит просмотра (1) маски OBJECT_ACCESS переменной отчета
-- (значение пользователя, иначе общее; нет значения — все права). Узел без отчета — 0.
create function dbo.squery_access(ngate int, login varchar) returns int language sql stable as $$
    select coalesce((select case when g.object_var is null then 0 else
               coalesce((select nullif(v.value, '')::int from dbo.object_var_values v
                         where v.link_up = g.object_var and v.property = dbo.prop_id('OBJECT_ACCESS')
                           and (v.users is null or v.users = (select u.uid from dbo.s_users u where u.loginame = login))
                         order by v.users is null, v.link desc limit 1), 7) & 1 end
            from dbo.gate g where g.link = ngate), 0)
$$;

-- GET_DOC_TYPE @code: отчет печати вида документа (свойство PRINT_SQUERY — код переменной отчета):
-- узел навигатора отчета, его наименование и код. Нет свойства — пустой набор (печать формой документа).
create function dbo.get_doc_type(code varchar)
returns table(gate_link varchar, name varchar, squery_code varchar) language sql stable as $$
    select g.link::varchar, v.name, v.code
    from dbo.object_var v join dbo.gate g on g.object_var = v.link
    where v.code = dbo.get_val(get_doc_type.code, 'PRINT_SQUERY', 0)
    order by g.link limit 1
$$;

-- Печать платежных поручений (SQL_PRINT вида: документы, связанные в sys_link с RID запроса).
create function dbo.doc_print_0401060(rid varchar)
returns table(link int, numdoc varchar, date_doc date, summa numeric, nazn varchar, note varchar)
language sql stable as $$
    select h.link, h.numdoc, h.date_doc, h.summa, h.nazn, h.note
    from dbo.sys_link s join dbo.doc_header h on h.link = s.link
    where s.rid = doc_print_0401060.rid
    order by h.date_doc, h.link
$$;

insert into object_var_values (link_up, property, users, value) values
    (obj_id('DOCUMENTS_0401060'), prop_id('SQL_PRINT'), null, 'exec DOC_PRINT_0401060 @RID'),
    (obj_id('DOCUMENTS_GOS_NEED'), prop_id('PRINT_SQUERY'), null, 'SQUERY_GOS_NEED_PRINT');

-- Отчет печати заявок на закупку (PRINT_SQUERY вида; узел навигатора в «Госзаказ»). PrintDocument передает отчету
-- только его коды: заявки выбирает параметр отчета — период дат заявок.
do $$
declare
    rep int; gz int; n1 int; n2 int;
begin
    insert into object_var (object, code, name, orders) values (obj_id('SQUERY_USER'), 'SQUERY_GOS_NEED_PRINT', 'Заявки на закупку', 3)
    returning link into rep;
    select g.link into gz from gate g where g.name = 'Госзаказ' and g.object is null and g.object_var is null order by g.link limit 1;
    insert into gate (link_up, name, object_var, orders) values (gz, 'Печать заявок на закупку', rep, 2);
    insert into object_var (object, name, orders, link_self) values (obj_id('SQUERY_NASTR'), 'Дата с', 1, rep) returning link into n1;
    insert into object_var (object, name, orders, link_self) values (obj_id('SQUERY_NASTR'), 'Дата по', 2, rep) returning link into n2;
    insert into object_var_values (link_up, property, value) values
        (n1, prop_id('SQUERY_KEY'), '@date1'), (n1, prop_id('SQUERY_CONTROL_TYPE'), 'DATE'), (n1, prop_id('SQUERY_NASTR_VALUE'), '01.01.2024'),
        (n2, prop_id('SQUERY_KEY'), '@date2'), (n2, prop_id('SQUERY_CONTROL_TYPE'), 'DATE'), (n2, prop_id('SQUERY_NASTR_VALUE'), '31.12.2024'),
        (rep, prop_id('SQUERY_REPORT'), '[gos_need_print.xls]'),
        (rep, prop_id('SQUERY_SQL'),
'select h.numdoc, h.date_doc, c.name as corr, h.date_plan, h.note, h.summa
from dbo.doc_header h left join dbo.s_corr c on c.link = h.corr
where h.object = dbo.obj_id(''DOCUMENTS_GOS_NEED'') and h.date_doc between @date1::date and @date2::date
order by h.date_doc, h.link');
end $$;

-- Панель формы отчета: построение отчета (плагин PrintReport с параметром FORM)
insert into s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('REPORT_MENU', 'report', 'BUTTON_PRINT_REPORT', 'Сформировать отчет', 'SmartBudget.PrintReport', null, 0, null, 'BUTTON', 1);
