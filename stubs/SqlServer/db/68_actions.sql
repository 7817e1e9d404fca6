-- Замена SQL Server (stubs/SqlServer): действия журнала документов (загружается после 60_documents.sql).
--   GetDocsSigns     #TEMP_SELECT_ANALITIC(LINK) -> exec DOC_ANALITIC_SELECT(_CREDIT) #TEMP_SELECT_ANALITIC, 'КОД'
--                    набор (NOTE — линк признака, NAME, checked: 1 — признак есть у всех документов)
--   SetDocsSigns     #TEMP_SELECT_LINKS(LINK), #TEMP_SELECT_CHECKS(checked, NOTE)
--                    -> exec DOC_ANALITIC_SAVE(_CREDIT) #TEMP_SELECT_LINKS, 'КОД', #TEMP_SELECT_CHECKS
--                    (_CREDIT — для видов класса DOCUMENT_GZ_CLASS: признаки вида CREDIT, иначе DEBIT)
--   AutoSetDocsSigns #TABLE_FOR_AUTOMAT(LINK) -> exec P_SETAUTO 'AUTOMAT_ANALITIC' (правила признаков, партия)
--                                             -> exec P_UNDO_ANALITIC (отмена последней партии автомата)
--   web_temp_collection @nMode, @cTable (#iia_temp_link_table(LINK)) -> набор (htmlcode):
--                    1 — сброс признаков (ResetDocsSigns), 2 — реестр документов (FormPrint), 3 — причины браковки
--   SaveExecDoc      exec get_val_1 'КНОПКА', 'EXECUTE_SQL_OBJECTS' -> SQL служебного модуля кнопки, его выполняют после
--                    #service_links(link, obj_code) клиента (CommonUtils.ExecServiceModule): набор (htmlcode)
-- Документ-основание копии — поле LINK_CLASS заявки (журнал: DocumentList.HasLinkClass).
set search_path = dbo, public;

-- ---------- документ-основание заявки ----------
alter table dbo.doc_header add column link_class int;
insert into dbo.doc_fields (object, calias, field, title, ftype, orders, list_orders, required, read_only, prec, width)
values (dbo.obj_id('DOCUMENTS_GOS_NEED'), 'doc', 'LINK_CLASS', 'Основание', 'NUMBER', 8, 7, 0, 0, 0, 80);

-- Заявка 812 — последующий документ заявки 810; платежные поручения для удаления и служебного модуля
insert into dbo.doc_header (link, object, numdoc, date_doc, summa, account, corr, date_plan, note, state, users, link_class) values
    (812, dbo.obj_id('DOCUMENTS_GOS_NEED'), '3', '2024-04-02', 350.00, 101, 700, '2024-05-01', 'Дозаказ бумаги', 0, 1, 810);
insert into dbo.doc_rows (link, link_up, calias, nrow, name, kbk, kol, price, summa) values
    (823, 812, 'spec', 0, 'Бумага А4, пачка', 720, 1, 350.00, 350.00);
insert into dbo.doc_header (link, object, numdoc, date_doc, summa, account, corr, kbk, nazn, state, users) values
    (830, dbo.obj_id('DOCUMENTS_0401060'), '5', '2024-03-20', 150.00, 101, 702, 720, 'Ошибочный платеж', 0, 1),
    (831, dbo.obj_id('DOCUMENTS_0401060'), '6', '2024-03-21', 2700.00, 101, 701, 721, 'Оплата водоснабжения', 0, 1);

-- ---------- аналитические признаки ----------
-- kind: DEBIT — признаки платежных документов, CREDIT — заявок (DOCUMENT_GZ_CLASS);
-- auto_rule — условие над шапкой h (dbo.doc_header) для автоматической простановки (P_SETAUTO)
create table dbo.doc_analitic_signs (
    link      int primary key default nextval('dbo.link_seq'),
    code      varchar(50) not null unique,
    name      varchar(254) not null,
    kind      varchar(10) not null,
    auto_rule text
);
-- Значения признаков документов; auto_batch — партия автомата (null — поставлен вручную)
create table dbo.doc_analitic_values (
    doc_link   int not null references dbo.doc_header(link) on delete cascade,
    sign       int not null references dbo.doc_analitic_signs(link) on delete cascade,
    auto_batch int,
    primary key (doc_link, sign)
);
create sequence dbo.analitic_batch_seq;

insert into dbo.doc_analitic_signs (code, name, kind, auto_rule) values
    ('AN_LARGE',   'Крупный платеж (от 10 000)',  'DEBIT',  'h.summa >= 10000'),
    ('AN_UTILITY', 'Коммунальные услуги',         'DEBIT',  'h.kbk = 721'),
    ('AN_CONTROL', 'На контроле',                 'DEBIT',  null),
    ('AN_URGENT',  'Срочная закупка',             'CREDIT', 'h.date_plan - h.date_doc < 30'),
    ('AN_PLAN',    'В плане закупок',             'CREDIT', null);

-- Признаки вида kind с отметкой «есть у всех документов таблицы ctable»
create function dbo.doc_analitic_list(ctable varchar, kind varchar) returns table("NOTE" int, "NAME" varchar, "checked" int)
language plpgsql as $$
begin
    return query execute format(
        'select s.link, s.name, case when (select count(*) from %1$I t) > 0 and not exists (select 1 from %1$I t
                 where not exists (select 1 from dbo.doc_analitic_values v where v.doc_link = t.link and v.sign = s.link))
                 then 1 else 0 end from dbo.doc_analitic_signs s where s.kind = $1 order by s.link', lower(ctable)) using kind;
end $$;

create function dbo.doc_analitic_select(ctable varchar, cdoccode varchar default null)
returns table("NOTE" int, "NAME" varchar, "checked" int) language sql as $$
    select * from dbo.doc_analitic_list(ctable, 'DEBIT')
$$;
create function dbo.doc_analitic_select_credit(ctable varchar, cdoccode varchar default null)
returns table("NOTE" int, "NAME" varchar, "checked" int) language sql as $$
    select * from dbo.doc_analitic_list(ctable, 'CREDIT')
$$;

-- Отметки checks (checked, note) для документов links: 1 — поставить вручную, 0 — снять (только признаки вида kind)
create function dbo.doc_analitic_store(clinks varchar, cchecks varchar, kind varchar) returns void language plpgsql as $$
begin
    execute format('delete from dbo.doc_analitic_values v using %I l, %I c, dbo.doc_analitic_signs s
                    where v.doc_link = l.link and v.sign = c.note and c.checked = 0 and s.link = c.note and s.kind = $1',
                   lower(clinks), lower(cchecks)) using kind;
    execute format('insert into dbo.doc_analitic_values (doc_link, sign)
                    select l.link, c.note from %I l cross join %I c join dbo.doc_analitic_signs s on s.link = c.note
                    where c.checked = 1 and s.kind = $1 and exists (select 1 from dbo.doc_header h where h.link = l.link)
                    on conflict (doc_link, sign) do update set auto_batch = null',
                   lower(clinks), lower(cchecks)) using kind;
end $$;

create function dbo.doc_analitic_save(clinks varchar, cdoccode varchar, cchecks varchar) returns void language sql as $$
    select dbo.doc_analitic_store(clinks, cchecks, 'DEBIT')
$$;
create function dbo.doc_analitic_save_credit(clinks varchar, cdoccode varchar, cchecks varchar) returns void language sql as $$
    select dbo.doc_analitic_store(clinks, cchecks, 'CREDIT')
$$;

-- exec P_SETAUTO 'AUTOMAT_ANALITIC': признаки с правилом для документов #TABLE_FOR_AUTOMAT новой партией автомата
create function dbo.p_setauto(ccode varchar default null) returns void language plpgsql as $$
declare b int := nextval('dbo.analitic_batch_seq'); s record;
begin
    if to_regclass('pg_temp."#table_for_automat"') is null then raise exception 'Нет таблицы #TABLE_FOR_AUTOMAT'; end if;
    for s in select * from dbo.doc_analitic_signs x where x.auto_rule is not null loop
        execute format('insert into dbo.doc_analitic_values (doc_link, sign, auto_batch)
                        select h.link, $1, $2 from "#table_for_automat" t join dbo.doc_header h on h.link = t.link
                        join dbo.s_objects o on o.link = h.object
                        where (dbo.obj_class_code(o.code) = ''DOCUMENT_GZ_CLASS'') = ($3 = ''CREDIT'') and (%s)
                        on conflict (doc_link, sign) do nothing', s.auto_rule) using s.link, b, s.kind;
    end loop;
end $$;

-- exec P_UNDO_ANALITIC: снятие признаков последней партии автомата у документов #TABLE_FOR_AUTOMAT
create function dbo.p_undo_analitic() returns void language plpgsql as $$
begin
    if to_regclass('pg_temp."#table_for_automat"') is null then raise exception 'Нет таблицы #TABLE_FOR_AUTOMAT'; end if;
    delete from dbo.doc_analitic_values v using "#table_for_automat" t
     where v.doc_link = t.link and v.auto_batch = (select max(x.auto_batch) from dbo.doc_analitic_values x
                                                  join "#table_for_automat" y on y.link = x.doc_link);
end $$;

-- ---------- причины браковки ----------
create table dbo.doc_break_reasons (
    link       int primary key default nextval('dbo.link_seq'),
    doc_link   int not null references dbo.doc_header(link) on delete cascade,
    reason     varchar(500) not null,
    date_break date not null default current_date
);
insert into dbo.doc_break_reasons (doc_link, reason, date_break) values
    (803, 'Неверно указан КБК получателя', '2024-03-06'),
    (803, 'Сумма превышает остаток лимита', '2024-03-06');

-- exec web_temp_collection @nMode, @cTable: 1 — сброс признаков, 2 — реестр, 3 — причины браковки (набор htmlcode)
create function dbo.web_temp_collection(nmode int, ctable varchar) returns table(htmlcode text) language plpgsql as $$
declare n int; body text;
begin
    if nmode = 1 then
        execute format('delete from dbo.doc_analitic_values v using %I t where v.doc_link = t.link', lower(ctable));
        get diagnostics n = row_count;
        return query select dbo.doc_html(format('Сброшено аналитических признаков: %s', n), '{}', '{}');
    elsif nmode = 2 then
        execute format('select string_agg(format(''<tr><td>%%s</td><td>%%s</td><td>%%s</td><td>%%s</td><td>%%s</td><td>%%s</td></tr>'',
                            o.name, h.numdoc, to_char(h.date_doc, ''DD.MM.YYYY''), h.summa, coalesce(c.name, ''''), s.name), '''' order by h.date_doc, h.link)
                        from %I t join dbo.doc_header h on h.link = t.link join dbo.s_objects o on o.link = h.object
                        join dbo.doc_state s on s.code = h.state left join dbo.s_corr c on c.link = h.corr', lower(ctable)) into body;
        return query select '<html><head><meta charset="utf-8"></head><body><h3>Реестр документов</h3><table border="1">'
                            || '<tr><th>Вид</th><th>Номер</th><th>Дата</th><th>Сумма</th><th>Получатель</th><th>Состояние</th></tr>'
                            || coalesce(body, '') || '</table></body></html>';
    elsif nmode = 3 then
        execute format('select string_agg(format(''<tr><td>%%s</td><td>%%s</td><td>%%s</td></tr>'', h.numdoc,
                            to_char(r.date_break, ''DD.MM.YYYY''), r.reason), '''' order by h.link, r.link)
                        from %I t join dbo.doc_header h on h.link = t.link join dbo.doc_break_reasons r on r.doc_link = h.link', lower(ctable)) into body;
        return query select '<html><head><meta charset="utf-8"></head><body><h3>Причины браковки</h3>'
                            || coalesce('<table border="1"><tr><th>Номер</th><th>Дата</th><th>Причина</th></tr>' || body || '</table>',
                                        '<p>Причин браковки нет.</p>') || '</body></html>';
    else
        raise exception 'Неизвестный режим web_temp_collection %', nmode;
    end if;
end $$;

-- ---------- служебный модуль «Принять документы» ----------
insert into dbo.s_objects (code, name, class) values ('SERVICE_ACCEPT_DOCS', 'Служебный модуль: прием документов', dbo.obj_id('NASTR_CLASS'));
insert into dbo.object_var_values (link_up, property, users, value)
values (dbo.obj_id('SERVICE_ACCEPT_DOCS'), dbo.obj_id('EXECUTE_SQL_OBJECTS'), null, 'exec SERVICE_ACCEPT_DOCS');

-- Новые и забракованные документы из #service_links переводятся в состояние «Принят»; протокол (htmlcode)
create function dbo.service_accept_docs() returns table(htmlcode text) language plpgsql as $$
declare done text[]; skipped text[];
begin
    select array_agg(format('№ %s принят', h.numdoc) order by h.link) filter (where h.state in (0, 3)),
           array_agg(format('№ %s в состоянии «%s»', h.numdoc, s.name) order by h.link) filter (where h.state not in (0, 3))
      into done, skipped
      from "#service_links" t join dbo.doc_header h on h.link = t.link and h.object = dbo.obj_id(t.obj_code)
      join dbo.doc_state s on s.code = h.state;
    update dbo.doc_header h set state = 1 from "#service_links" t
     where h.link = t.link and h.object = dbo.obj_id(t.obj_code) and h.state in (0, 3);
    return query select dbo.doc_html(format('Прием документов: принято %s', coalesce(cardinality(done), 0)), skipped, done);
end $$;

-- ---------- инструменты журналов ----------
insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders)
select d.code, 'list', t.obj_code, t.title, t.plugin, null, t.access, t.parent, t.tool_type, t.orders
from (values ('DOCUMENTS_0401060'), ('DOCUMENTS_GOS_NEED')) d(code)
cross join (values
    ('POPUP_COPY',            'Копирование',                      null,                                  0, null,           'POPUP',  20),
    ('BUTTON_COPY_LINKED',    'Копировать со ссылкой на документ','SmartBudget.CopyDocumentLinked',      2, 'POPUP_COPY',   'BUTTON', 21),
    ('BUTTON_COPY_TO_DRAFT',  'Копировать в черновики',           'SmartBudget.CopyToDraft',             2, 'POPUP_COPY',   'BUTTON', 22),
    ('BUTTON_DRAFT_LINKED',   'В черновики со ссылкой',           'SmartBudget.CopyDocumentLinkedToDraft', 2, 'POPUP_COPY', 'BUTTON', 23),
    ('BUTTON_DELETE_LOCAL',   'Удалить локальные документы',      'SmartBudget.DeleteLocalDocuments',    0, null,           'BUTTON', 24),
    ('BUTTON_TRANSFER',       'Передать на сервер',               'SmartBudget.TransferToServer',        2, null,           'BUTTON', 25),
    ('BUTTON_SIGN',           'Подписать (ЭЦП)',                  'SmartBudget.SignDocumentList',        0, null,           'BUTTON', 26),
    ('POPUP_ANALITIC',        'Аналитические признаки',           null,                                  0, null,           'POPUP',  27),
    ('BUTTON_AN_SET',         'Установить вручную',               'SmartBudget.SetAnaliticSigns',        2, 'POPUP_ANALITIC', 'BUTTON', 28),
    ('BUTTON_AN_RUN',         'Проставить автоматически',         'SmartBudget.RunAnaliticSigns',        2, 'POPUP_ANALITIC', 'BUTTON', 29),
    ('BUTTON_AN_UNDO',        'Отменить последнюю простановку',   'SmartBudget.UndoAnaliticSigns',       2, 'POPUP_ANALITIC', 'BUTTON', 30),
    ('BUTTON_AN_RESET',       'Сбросить признаки',                'SmartBudget.ResetAnaliticSigns',      2, 'POPUP_ANALITIC', 'BUTTON', 31),
    ('SERVICE_ACCEPT_DOCS',   'Принять документы',                'SmartBudget.ServiceModule(Принять выбранные документы?)', 2, null, 'BUTTON', 32),
    ('BUTTON_BREAK_REASON',   'Причины браковки',                 'SmartBudget.ViewBreakReason',         0, null,           'BUTTON', 33),
    ('BUTTON_REESTR',         'Печать реестра',                   'SmartBudget.PrintReestr',             0, null,           'BUTTON', 34)
) t(obj_code, title, plugin, access, parent, tool_type, orders);
