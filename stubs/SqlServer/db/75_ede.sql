-- Замена SQL Server: электронный обмен документами (ЭОД) и первичные документы.
-- Загружается после 60_documents.sql (таблицы и функции документов). Соглашение о процедурах — в начале schema.sql.
-- Веб-методы и что они вызывают:
--   GetReplaceSetting      select dbo.get_val('<протокол>', 'NASTR_CHAR_TRANSLATE', 0)
--                          строка 1 — диапазоны кодов cp1251 для удаления (a-b,...), строка 2 — замены (x=y,...)
--   EDEGetDocumentList     <скрипт парсера: #PP/#PPST или #RL/#RLO/#RLST/#eod_doc_type>,
--                          exec SIMPLEEOD @ObjCode = <протокол>, @isShowList = 1, @Text OUTPUT
--                          -> список документов файла (LINK — номер документа в файле) и @Text = 'таблица&колонка1&...'
--   EDESaveDocuments       <скрипт парсера + #smartedelinks(link) — выбранные документы>,
--                          exec SIMPLEEOD @ObjCode, @isShowList = 0, @TableLinks = '#smartedelinks'
--                          -> набор (htmlcode, nresult): протокол; nresult 0 — все созданы, 1 — часть пропущена, 3 — ни одного
--   ExecutePackedDataSet   exec EOD_TAX_OUT @dBegin, @dEnd, @nNotEmpty — файлы выгрузки 28н (FormExport28n)
--   GEdeFileText           #eodlinks(link), exec web_eod_form_text @cDocCode, @cTable, @filename OUTPUT (RETURN 0 —
--                          текст файла, иначе сообщение об ошибке)
--   GetPrimaryDocumentsList / RemovePrimaryDocuments
--                          #iia_temp_link_table(link), exec SET_GET_PRIMARY_IMAGE @cMode = 'list' | 'del', @cTable
-- Протоколы ЭОД (коды объектов — m_nastrCode парсеров, s_format.xml): PROTOCOLS_EOD_0401002 (ZS, заявки),
-- PROTOCOLS_EOD_0510033_OUT (PP/RP/PF, платежные поручения), PROTOCOLS_EOD_7700022 (BR/LB, роспись и лимиты).
-- Заявки и платежные поручения становятся документами DOCUMENTS_0401060, роспись и лимиты — DOCUMENTS_7700022.
-- Первичные документы (DOCUMENT_MODE_PRIMARY_IMAGE) — шапки doc_header с полями FILENAME (имя файла у клиента),
-- PATH (путь на сервере, который вернул AddPrimaryDocument: uploads/<логин>/<файл>), NOTE, DATE, LINK_DOC (документ,
-- к которому относится образ).
set search_path = dbo, public;

-- ---------- метаданные ----------
insert into dbo.s_objects (code, name, class) values
    ('NASTR_CHAR_TRANSLATE',      'Замена символов при приеме файлов ЭОД',   dbo.obj_id('PROPERTY_CLASS')),
    ('PROTOCOLS_EOD_0401002',     'Прием заявок на кассовый расход',        dbo.obj_id('NASTR_CLASS')),
    ('PROTOCOLS_EOD_0510033_OUT', 'Прием платежных поручений',              dbo.obj_id('NASTR_CLASS')),
    ('PROTOCOLS_EOD_7700022',     'Прием бюджетной росписи и лимитов',      dbo.obj_id('NASTR_CLASS')),
    ('DOCUMENTS_7700022',         'Бюджетная роспись',                      dbo.obj_id('DOCUMENT_CLASS'))
on conflict (code) do nothing;

-- Платежные поручения: удалить управляющие символы, «№» (185) заменить на «N» (78)
insert into dbo.object_var_values (link_up, property, users, value) values
    (dbo.obj_id('PROTOCOLS_EOD_0510033_OUT'), dbo.obj_id('NASTR_CHAR_TRANSLATE'), null, E'1-8,11-12,14-31\r\n185=78');

-- Поля первичного документа и бюджетной росписи в хранении шапок
alter table dbo.doc_header add column filename varchar(255), add column path varchar(500),
                           add column "date" date, add column link_doc int;

insert into dbo.object_var_values (link_up, property, users, value)
select dbo.obj_id(d.code), dbo.obj_id(p.prop), null, p.value
from (values ('DOCUMENT_MODE_PRIMARY_IMAGE'), ('DOCUMENTS_7700022')) d(code)
cross join (values ('CLOSE_CODE', 'LINK'), ('OPEN_CODE', 'NUMDOC'), ('REMOVE_OBJECT_METHOD', 'exec DOC_DELETE'),
                   ('OBJECT_ACCESS', '7')) p(prop, value)
where not exists (select 1 from dbo.object_var_values v where v.link_up = dbo.obj_id(d.code) and v.property = dbo.obj_id(p.prop));

insert into dbo.doc_aliases (object, calias, orders, name, multirow, required, storage) values
    (dbo.obj_id('DOCUMENT_MODE_PRIMARY_IMAGE'), 'doc', 1, 'Первичный документ', 0, 0, 'doc_header'),
    (dbo.obj_id('DOCUMENTS_7700022'), 'doc',  1, 'Бюджетная роспись', 0, 0, 'doc_header'),
    (dbo.obj_id('DOCUMENTS_7700022'), 'rows', 2, 'Строки росписи',    1, 1, 'doc_rows')
on conflict (object, calias) do nothing;

insert into dbo.doc_fields (object, calias, field, title, ftype, dict, orders, list_orders, select_orders, required, read_only, len, prec, width, def_value)
select dbo.obj_id(x.code), x.calias, x.field, x.title, x.ftype, null, x.orders, x.lo, x.lo, x.req, x.ro, x.len, x.prec, x.width, x.def
from (values
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'doc', 'FILENAME', 'Файл',              'TEXT',   1, 1, 1, 0, 255, null, 250, null),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'doc', 'NOTE',     'Комментарий',       'TEXT',   2, 2, 0, 0, 500, null, 250, null),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'doc', 'DATE',     'Дата',              'DATE',   3, 3, 0, 0, null, null, 100, 'current_date'),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'doc', 'PATH',     'Путь на сервере',   'TEXT',   4, 4, 0, 0, 500, null, 200, null),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'doc', 'LINK_DOC', 'Документ',          'NUMBER', 5, null, 0, 0, null, 0, 80, null),
    ('DOCUMENTS_7700022', 'doc',  'NUMDOC',   'Номер',        'TEXT',   1, 1, 1, 0, 50, null, 80, 'dbo.doc_next_number(''DOCUMENTS_7700022'')'),
    ('DOCUMENTS_7700022', 'doc',  'DATE_DOC', 'Дата',         'DATE',   2, 2, 1, 0, null, null, 100, 'current_date'),
    ('DOCUMENTS_7700022', 'doc',  'NOTE',     'Распорядитель','TEXT',   3, 3, 0, 0, 500, null, 300, null),
    ('DOCUMENTS_7700022', 'doc',  'SUMMA',    'Сумма',        'NUMBER', 4, 4, 0, 1, null, 2, 120, null),
    ('DOCUMENTS_7700022', 'rows', 'NAME',     'КБК',          'TEXT',   1, null, 1, 0, 254, null, 200, null),
    ('DOCUMENTS_7700022', 'rows', 'SUMMA',    'Сумма',        'NUMBER', 2, null, 1, 0, null, 2, 120, null)
) x(code, calias, field, title, ftype, orders, lo, req, ro, len, prec, width, def)
on conflict (object, calias, field) do nothing;

-- Узел навигатора журнала росписи
insert into dbo.gate (link_up, name, object, orders)
select g.link, 'Бюджетная роспись', dbo.obj_id('DOCUMENTS_7700022'), 3 from dbo.gate g where g.name = 'Документы';

-- Первичные документы платежного поручения 800 (файлы — в uploads/budget сайта, если их туда положили)
insert into dbo.doc_header (object, numdoc, filename, path, note, "date", link_doc, state, users) values
    (dbo.obj_id('DOCUMENT_MODE_PRIMARY_IMAGE'), '1', 'schet15.png', 'uploads/budget/schet15.png', 'Счет № 15', '2024-01-10', 800, 0, 1);

-- ---------- ЭОД: прием ----------
-- Текст даты файла ЭОД (дд.мм.гггг или гггг-мм-дд) -> date
create function dbo.ede_date(s text) returns date language sql immutable as
$$ select dbo.doc_norm('DATE', s)::date $$;

-- Документы файла в общей форме: (n, numdoc, date_doc, summa, inn, kpp, corr_name, nazn, kbk, kind)
create function dbo.ede_docs(objcode varchar)
returns table(n int, numdoc varchar, date_doc date, summa numeric, inn varchar, kpp varchar, corr_name varchar, nazn varchar, kbk varchar)
language plpgsql as $$
begin
    case upper(objcode)
    when 'PROTOCOLS_EOD_0510033_OUT', 'PROTOCOLS_EOD_0401002' then
        if dbo.object_id('tempdb..#pp') is null then raise exception 'Нет данных платежных документов (#PP)'; end if;
        return query execute format(
            'select p.link, p.%1$I::varchar, dbo.ede_date(p.%2$I), p.%3$I::numeric, p.inn_rcp::varchar, p.kpp_rcp::varchar,
                    p.name_rcp::varchar, p.purpose::varchar,
                    (select concat(s.glava, s.razdel, s.statia, s.vid, s.e_klass) from "#ppst" s where s.link_up = p.link order by s.link limit 1)::varchar
             from "#pp" p order by p.link',
            case when upper(objcode) = 'PROTOCOLS_EOD_0401002' then 'num_zvk' else 'num_pp' end,
            case when upper(objcode) = 'PROTOCOLS_EOD_0401002' then 'date_zvk' else 'date_pp' end,
            case when upper(objcode) = 'PROTOCOLS_EOD_0401002' then 'sum_zvk' else 'sum_pp' end);
    when 'PROTOCOLS_EOD_7700022' then
        if dbo.object_id('tempdb..#rl') is null then raise exception 'Нет данных росписи (#RL)'; end if;
        return query select r.link, r.number::varchar, dbo.ede_date(r.date),
                            (select sum(dbo.ede_rlst_sum(to_jsonb(s))) from "#rlst" s where s.link_up = r.link),
                            null::varchar, null::varchar, r.name_rbs::varchar,
                            concat_ws(' ', case (select t.type from "#eod_doc_type" t limit 1) when 1 then 'Бюджетная роспись'
                                                                                              else 'Лимиты бюджетных обязательств' end,
                                      r.prim)::varchar, null::varchar
                     from "#rl" r order by r.link;
    else
        raise exception 'Протокол приема % не поддерживается', objcode;
    end case;
end $$;

-- Сумма строки росписи за год
create function dbo.ede_rlst_sum(s jsonb) returns numeric language sql immutable as
$$ select sum(coalesce(s ->> ('sum' || i), '0')::numeric) from generate_series(1, 12) i $$;

-- exec SIMPLEEOD @ObjCode, @isShowList = 1, @Text OUTPUT — список документов файла;
-- exec SIMPLEEOD @ObjCode, @isShowList = 0, @TableLinks = '#smartedelinks' — создание выбранных документов.
create function dbo.simpleeod(objcode varchar, isshowlist int default 1, tablelinks varchar default null,
                              out text varchar, out rs refcursor) language plpgsql as $$
#variable_conflict use_column
declare
    d record; target varchar; o int; nlink int; ncorr int; made text[] := '{}'; skipped text[] := '{}'; sel int[];
begin
    target := case when upper(objcode) = 'PROTOCOLS_EOD_7700022' then 'DOCUMENTS_7700022' else 'DOCUMENTS_0401060' end;
    if isshowlist = 1 then
        simpleeod.text := 'EDE_DOCUMENTS&Номер&Дата&Сумма&Корреспондент&Назначение&КБК';
        open rs for select cast(x.n as int) as "LINK", x.numdoc as "NUMDOC", x.date_doc::timestamp as "DATE_DOC",
                           cast(x.summa as numeric(18,2)) as "SUMMA", x.corr_name as "CORR", x.nazn as "NAZN", x.kbk as "KBK"
                    from dbo.ede_docs(objcode) x;
        return;
    end if;
    if tablelinks is null or dbo.object_id('tempdb..' || tablelinks) is null then
        raise exception 'Не передана таблица выбранных документов';
    end if;
    execute format('select array_agg(link) from %I', lower(tablelinks)) into sel;
    o := dbo.obj_id(target);
    for d in select * from dbo.ede_docs(objcode) x where x.n = any(sel) loop
        if d.numdoc is null or d.date_doc is null or d.summa is null then
            skipped := skipped || format('№ %s от %s: не заполнены номер, дата или сумма', d.numdoc, d.date_doc);
            continue;
        end if;
        if exists (select 1 from dbo.doc_header h where h.object = o and h.numdoc = d.numdoc and h.date_doc = d.date_doc
                   and h.summa = d.summa) then
            skipped := skipped || format('№ %s от %s: документ уже есть', d.numdoc, to_char(d.date_doc, 'DD.MM.YYYY'));
            continue;
        end if;
        ncorr := null;
        if d.inn is not null then
            select c.link into ncorr from dbo.s_corr c where c.inn = d.inn order by c.link limit 1;
            if ncorr is null then
                insert into dbo.s_corr (name, inn, kpp) values (coalesce(d.corr_name, d.inn), d.inn, d.kpp) returning link into ncorr;
            end if;
        end if;
        insert into dbo.doc_header (object, numdoc, date_doc, summa, corr, nazn, note, kbk, account, state, users)
        values (o, d.numdoc, d.date_doc, d.summa, ncorr, left(d.nazn, 500), case when target = 'DOCUMENTS_7700022' then left(d.corr_name, 500) end,
                (select a.link from dbo.s_account a where a.object = dbo.obj_id('DICTIONARY_KBK') and a.account = d.kbk limit 1),
                case when target = 'DOCUMENTS_0401060' then
                    (select r.record from dbo.get_val_rec_user('NASTR_DEFAULT_PERSONAL_ACCOUNT', 'USED_VALUES_02', 0) r limit 1) end,
                0, dbo.cur_uid())
        returning link into nlink;
        if target = 'DOCUMENTS_7700022' then
            insert into dbo.doc_rows (link_up, calias, nrow, name, summa)
            select nlink, 'rows', (row_number() over (order by s.link)) - 1, concat(s.glava, s.razdel, s.statia, s.vid, s.e_klass),
                   dbo.ede_rlst_sum(to_jsonb(s))
            from "#rlst" s where s.link_up = d.n;
        end if;
        made := made || format('№ %s от %s на сумму %s', d.numdoc, to_char(d.date_doc, 'DD.MM.YYYY'), d.summa);
    end loop;
    open rs for
        select dbo.doc_html(format('Прием документов «%s»: создано %s', (select s.name from dbo.s_objects s where s.link = o),
                                   coalesce(array_length(made, 1), 0))
                            || coalesce('<ul><li>' || array_to_string(made, '</li><li>') || '</li></ul>', ''),
                            skipped, '{}') as htmlcode,
               case when coalesce(array_length(made, 1), 0) = 0 then 3 when array_length(skipped, 1) > 0 then 1 else 0 end as nresult;
end $$;

-- ---------- ЭОД: выгрузка ----------
-- Строки PP и PPST платежных поручений links в формате 2007.07 (суммы в копейках), по дате; null — нет документов.
create function dbo.eod_pp_lines(links int[]) returns text language sql stable as $$
    select string_agg(
               'PP|' || array_to_string(array[h.numdoc, to_char(h.date_doc, 'DD.MM.YYYY'), '', to_char(h.summa * 100, 'FM999999999990'),
                   '', '', '', '', ua.name, ua.caccount, '', '', '', '', '', '', '', '',
                   c.inn, c.kpp, c.name, '', '', '', '', '', '', '', '', '', '',
                   h.nazn, '', '', k.account, '', '', '', '', '', '', ''], '|', '') || '|' || E'\r\n'
               || 'PPST|' || array_to_string(array[substr(k.account, 1, 3), substr(k.account, 4, 4), substr(k.account, 8, 10),
                   substr(k.account, 18, 3), substr(k.account, 21, 3), '', '', '', '', '', '', '',
                   to_char(h.summa * 100, 'FM999999999990'), ''], '|', '') || '|',
               E'\r\n' order by h.date_doc, h.link)
    from dbo.doc_header h
    left join dbo.s_corr c on c.link = h.corr
    left join dbo.s_account k on k.link = h.kbk
    left join lateral (select u.name, u.caccount from dbo.s_user_account u where u.account = h.account limit 1) ua on true
    where h.link = any(links) and h.object = dbo.obj_id('DOCUMENTS_0401060')
$$;

-- Заголовок файла ЭОД
create function dbo.eod_header() returns text language sql stable as
$$ select 'FK|2007.07|Smart-Бюджет|' || coalesce(dbo.get_val('PROJECT', 'RELEASE_NUMBER', 0), '') || '||' || E'\r\n' $$;

-- exec web_eod_form_text @cDocCode, @cTable = '#eodlinks', @filename OUTPUT: файл платежных поручений
-- (имя PPммдд.PP1); ошибка — RETURN 1 и текст сообщения.
create function dbo.web_eod_form_text(cdoccode varchar, ctable varchar, out filename varchar, out return_value int, out rs refcursor)
language plpgsql as $$
declare links int[]; body text;
begin
    execute format('select array_agg(link) from %I', lower(ctable)) into links;
    return_value := 1;
    if upper(cdoccode) <> 'DOCUMENTS_0401060' then
        open rs for select format('Выгрузка документов вида «%s» не предусмотрена', coalesce(dbo.obj_name(dbo.obj_id(cdoccode)), cdoccode));
        return;
    end if;
    body := dbo.eod_pp_lines(links);
    if body is null then
        open rs for select 'Нет сохраненных платежных поручений для выгрузки'::text;
        return;
    end if;
    return_value := 0;
    filename := 'PP' || to_char(current_date, 'MMDD') || '.PP1';
    open rs for select dbo.eod_header() || body || E'\r\n';
end $$;

-- exec EOD_TAX_OUT @dBegin, @dEnd (гггг-мм-дд), @nNotEmpty: выгрузка 28н — по файлу на налоговую инспекцию
-- (корреспондент с кодом СОНО, COLUMN_DICT_IMNS_SONO) с платежными поручениями ей за период; @nNotEmpty = 1 — без пустых.
create function dbo.eod_tax_out(dbegin date, dend date, nnotempty int default 0)
returns table("FILENAME" varchar, "TEXT" text, "CNT" int) language sql stable as $$
    select format('TX%s_%s.PP1', a.value, to_char(dend, 'MMDD'))::varchar,
           dbo.eod_header() || coalesce(dbo.eod_pp_lines(d.links) || E'\r\n', ''), coalesce(array_length(d.links, 1), 0)
    from dbo.s_corr c
    join dbo.s_corr_app a on a.link_up = c.link and a.object = dbo.obj_id('COLUMN_DICT_IMNS_SONO')
    cross join lateral (select array_agg(h.link) links from dbo.doc_header h where h.object = dbo.obj_id('DOCUMENTS_0401060')
                        and h.corr = c.link and h.date_doc between dbegin and dend) d
    where coalesce(nnotempty, 0) = 0 or d.links is not null
    order by a.value
$$;

-- Налоговые инспекции (получатели налоговых платежей)
insert into dbo.s_corr (link, name, inn, kpp) values
    (705, 'ИФНС России № 1 по г. Москве',  '7701111111', '770101001'),
    (706, 'ИФНС России № 2 по г. Москве',  '7702222222', '770201001');
insert into dbo.s_corr_app (link_up, object, value) values
    (705, dbo.obj_id('COLUMN_DICT_IMNS_SONO'), '7701'),
    (706, dbo.obj_id('COLUMN_DICT_IMNS_SONO'), '7702');

-- ---------- первичные документы ----------
-- exec SET_GET_PRIMARY_IMAGE @cMode = 'list' | 'del', @cTable: список образов документов из таблицы (или самих образов);
-- 'del' удаляет записи образов из таблицы (файлы в uploads остаются) и возвращает удаленные линки.
create function dbo.set_get_primary_image(cmode varchar, ctable varchar) returns refcursor language plpgsql as $$
declare links int[]; c refcursor; o int := dbo.obj_id('DOCUMENT_MODE_PRIMARY_IMAGE');
begin
    execute format('select array_agg(link) from %I', lower(ctable)) into links;
    if lower(cmode) = 'list' then
        open c for select cast(h.link as int) as "LINK", cast(h.filename as varchar(255)) as "FILENAME", cast(h.note as varchar(500)) as "NOTE",
                          cast(h."date" as timestamp) as "DATE", cast(h.path as varchar(500)) as "PATH", cast(h.link_doc as int) as "LINK_DOC",
                          cast(s.name as varchar(100)) as "CANALITIC"
                   from dbo.doc_header h join dbo.doc_state s on s.code = h.state
                   where h.object = o and (h.link_doc = any(links) or h.link = any(links))
                   -- по линку, как тексты SIGN_GET_SIGNATURES: FormCrypto сопоставляет по номеру пути образов (в порядке списка)
                   order by h.link;
    elsif lower(cmode) = 'del' then
        open c for with del as (delete from dbo.doc_header h where h.object = o and h.link = any(links) returning h.link)
                   select cast(link as int) as "LINK" from del;
    else
        raise exception 'Неизвестный режим SET_GET_PRIMARY_IMAGE: %', cmode;
    end if;
    return c;
end $$;
