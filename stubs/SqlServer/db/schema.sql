-- Замена SQL Server (stubs/SqlServer): базовая схема БД SmartBudget для PostgreSQL 15.
-- Загружается пользователем budget (владелец данных) в базу smartbudget скриптом ../start.sh.
--
-- ======================= СОГЛАШЕНИЕ О ПРОЦЕДУРАХ И ФУНКЦИЯХ =======================
-- Всё лежит в схеме dbo; у соединений search_path = dbo, public, поэтому "dbo.x" и "x" — одно и то же.
-- 1. Процедура T-SQL = ФУНКЦИЯ PostgreSQL в схеме dbo, имя — имя процедуры в нижнем регистре:
--      exec [dbo].[Navigator] @nCut = 1   ->  select * from "dbo"."navigator"("ncut" => '1')
--      GET_DOC_MENU @code, @visibility1   ->  dbo.get_doc_menu(code, visibility1, ...)
--    Имена-ключевые слова создавайте в кавычках: dbo."check", dbo."save" (заглушка всегда кавычит имена).
--    Именно функция (create function), не create procedure: заглушка вызывает её через select * from.
-- 2. Параметры: имя параметра T-SQL без @, в нижнем регистре (@nLinkNavigator -> nlinknavigator).
--    Именованные аргументы передаются как name => value, позиционные — по порядку объявления.
--    Значения приходят литералами без типа ('5', 'abc', NULL), поэтому тип параметра может быть любым
--    (int, varchar, date...). Необязательным параметрам дайте DEFAULT (exec P @x = default тоже их опускает).
--    В plpgsql имена параметров конфликтуют с колонками: пишите #variable_conflict use_column
--    или квалифицируйте параметр именем функции (get_doc_list.nlinknavigator).
-- 3. Что видит клиент:
--      returns void                         -> ни одного набора строк (exec set_val ...);
--      returns table(...) / returns setof   -> один набор строк, колонки как в returns table;
--      returns setof refcursor / refcursor  -> каждый открытый курсор — отдельный набор строк, по порядку
--                                             (так делаются процедуры с несколькими наборами: GET_OBJECT_FIELDS);
--      returns <скаляр>                     -> набор из одной строки с одной колонкой;
--      OUT-параметры (функция НЕ setof)     -> выходные параметры @x OUTPUT с тем же именем;
--                                             OUT return_value int — код возврата процедуры (RETURN n),
--                                             по умолчанию 0; OUT-параметр типа refcursor — набор строк.
--    Пример процедуры с выходным параметром и кодом возврата:
--      create function dbo.web_eod_form_text(cdoccode varchar, ctable varchar,
--             out filename varchar, out return_value int, out rs refcursor) ...
-- 4. Временные таблицы: #Name и ##Name клиента — временные таблицы PostgreSQL с именем "#name"
--    (нижний регистр, с решёткой, всегда в кавычках), живут до конца соединения.
--    Процедура получает имя строкой (@cTable = '#eodlinks') и обращается так:
--      execute format('select link from %I', lower(ctable));
-- 5. Ошибка: raise exception 'текст' -> SqlException с этим текстом (номер 50000, класс 16).
--    raise notice 'текст' -> информационное сообщение (InfoMessage).
-- 6. Текущий пользователь: session_user = логин SQL (User ID); dbo.cur_uid() — его uid в s_users.
-- 7. Совместимость с T-SQL (остальное переводит заглушка): getdate(), len(), object_id('tempdb..#x'),
--    user_id(), suser_sname(), оператор + для строк.
-- 8. Настройки: значение свойства объекта хранится в object_var_values (link_up = link объекта,
--    property = link свойства в s_objects, users = uid или NULL для общего значения).
--    Третий аргумент get_val/get_val_1/set_val/get_val_rec_user — пользователь:
--      NULL — общее значение; 0 — текущий пользователь; N — пользователь с uid N.
--    Чтение для пользователя (0 или N) берёт его значение, а если его нет — общее.
--    Запись set_val(..., 0, v) пишет значение текущего пользователя, set_val(..., NULL, v) — общее.
-- ================================================================================

create schema if not exists dbo;
set search_path = dbo, public;

-- Общий счётчик link: объекты, переменные, значения и записи не пересекаются по link.
create sequence if not exists dbo.link_seq start 1000;

-- Объекты метаданных: классы, документы, справочники, настройки (NASTR_*), свойства (CHAR_VALUE...).
create table dbo.s_objects (
    link    int primary key default nextval('dbo.link_seq'),
    code    varchar(100) not null unique,
    name    varchar(254),
    class   int references dbo.s_objects(link),   -- класс объекта (DOCUMENT_GZ_CLASS, NASTR_CLASS...)
    link_up int,                                   -- родитель в дереве объектов
    orders  int
);

-- Переменные объектов: варианты отчётов, отборы, фильтры, пользовательские объекты.
create table dbo.object_var (
    link       int primary key default nextval('dbo.link_seq'),
    object     int references dbo.s_objects(link),
    code       varchar(100),
    name       varchar(254),
    orders     int,
    users      int,
    link_self  int,
    link_state int
);

-- Значения свойств (настройки) объекта или переменной, общие (users is null) и пользовательские.
create table dbo.object_var_values (
    link     int primary key default nextval('dbo.link_seq'),
    link_up  int not null,
    property int not null references dbo.s_objects(link),
    users    int,
    value    text
);
create index on dbo.object_var_values (link_up, property);

-- Записи (список ссылок) значения или переменной: отборы отчётов, множественные настройки.
create table dbo.object_var_records (
    link    int primary key default nextval('dbo.link_seq'),
    link_up int not null,
    record  int
);
create index on dbo.object_var_records (link_up);

-- Дерево группировки отчёта.
create table dbo.object_var_tree (
    link      int primary key default nextval('dbo.link_seq'),
    link_up   int,
    link_self int,
    record    int,
    name      varchar(254),
    checked   int,
    orders    int
);

-- Пользователи БД (uid) и их логины.
create table dbo.s_users (
    uid      int primary key,
    loginame varchar(128) not null unique,
    name     varchar(254),
    gid      int
);

-- Совместимость: sysusers SQL Server (uid, name = логин, gid).
create view dbo.sysusers as select uid, loginame as name, gid from dbo.s_users;

-- Узлы навигатора; object_var — переменная (отчёт/журнал), object — класс документов.
create table dbo.gate (
    link       int primary key default nextval('dbo.link_seq'),
    link_up    int,
    name       varchar(254),
    object     int,
    object_var int,
    orders     int
);

-- Реквизиты корреспондентов (ФИО руководителя, бухгалтера...): object = колонка COLUMN_DICT_*.
create table dbo.s_corr_app (
    link    int primary key default nextval('dbo.link_seq'),
    link_up int not null,
    object  int,
    value   text
);

-- Счета и справочники счетов.
create table dbo.s_account (
    link    int primary key default nextval('dbo.link_seq'),
    object  int,
    account varchar(50),
    name    varchar(254)
);
create table dbo.t_acc_dict (
    link         int primary key default nextval('dbo.link_seq'),
    object       int,
    account      int,
    account_dict int
);
create table dbo.acc_bacc (
    account  int,
    baccount varchar(50)
);

-- Лицевые счета пользователя (corr_user_data): account — link счёта, caccount — контрольный разряд.
create table dbo.s_user_account (
    link     int primary key default nextval('dbo.link_seq'),
    users    int not null,
    account  int not null,
    caccount varchar(10),
    name     varchar(254)
);

-- Связки для печати (RID запроса -> link документа) и примечания.
create table dbo.sys_link (rid varchar(40), link int);
create table dbo.s_note (
    link int primary key default nextval('dbo.link_seq'),
    code varchar(100),
    name varchar(254)
);

-- ---------- совместимость с T-SQL ----------
create function dbo.getdate() returns timestamp language sql stable as $$ select localtimestamp $$;
create function dbo.len(s text) returns int language sql immutable as $$ select length(rtrim(s)) $$;
create function dbo.suser_sname() returns varchar language sql stable as $$ select session_user::varchar $$;
create function dbo.user_id(login text default null) returns int language sql stable as
$$ select uid from dbo.s_users where lower(loginame) = lower(coalesce(login, session_user)) $$;
-- object_id('tempdb..#x') -> oid временной таблицы "#x"; object_id('dbo.t') -> oid таблицы.
create function dbo.object_id(name text, kind text default null) returns int language sql stable as $$
    select case when name ilike 'tempdb..%'
                then to_regclass('pg_temp.' || quote_ident(lower(substr(name, 9))))::oid::int
                else to_regclass(lower(replace(replace(name, '[', ''), ']', '')))::oid::int end
$$;
-- '+' для строк, как в T-SQL.
create function dbo.concat_plus(a text, b text) returns text language sql immutable as $$ select a || b $$;
create operator dbo.+ (leftarg = text, rightarg = text, function = dbo.concat_plus);

-- ---------- общие функции объектов ----------
-- Текущий пользователь (uid в s_users по логину соединения).
create function dbo.cur_uid() returns int language sql stable as
$$ select uid from dbo.s_users where lower(loginame) = lower(session_user) $$;

-- link объекта по коду: объекты s_objects, затем переменные object_var.
create function dbo.obj_id(code varchar) returns int language sql stable as $$
    select coalesce((select o.link from dbo.s_objects o where upper(o.code) = upper(obj_id.code)),
                    (select min(v.link) from dbo.object_var v where upper(v.code) = upper(obj_id.code)))
$$;

-- link свойства по коду.
create function dbo.prop_id(code varchar) returns int language sql stable as
$$ select o.link from dbo.s_objects o where upper(o.code) = upper(prop_id.code) $$;

-- Код класса объекта.
create function dbo.obj_class_code(code varchar) returns varchar language sql stable as $$
    select c.code from dbo.s_objects o join dbo.s_objects c on c.link = o.class where upper(o.code) = upper(obj_class_code.code)
$$;

-- Наименование объекта или переменной по link.
create function dbo.obj_name(link int) returns varchar language sql stable as $$
    select coalesce((select o.name from dbo.s_objects o where o.link = obj_name.link),
                    (select v.name from dbo.object_var v where v.link = obj_name.link))
$$;

-- Объекты по списку кодов 'A, B, C'.
create function dbo.obj_id_m(codes varchar) returns table(link int, code varchar) language sql stable as $$
    select o.link, o.code from dbo.s_objects o
    where upper(o.code) in (select upper(trim(x)) from unnest(string_to_array(codes, ',')) x)
$$;

-- Объекты класса.
create function dbo.obj_class_id_m(class_code varchar) returns table(link int, code varchar, name varchar) language sql stable as $$
    select o.link, o.code, o.name from dbo.s_objects o where o.class = dbo.obj_id(class_code) order by o.orders, o.name
$$;

-- Строка значения: пользователь nuser (0 — текущий) или общее (users is null), пользовательское впереди.
create function dbo.val_row(code varchar, prop varchar, nuser int) returns dbo.object_var_values language sql stable as $$
    select v.* from dbo.object_var_values v
    where v.link_up = dbo.obj_id(code) and v.property = dbo.prop_id(prop)
      and (v.users is null or v.users = case when nuser = 0 then dbo.cur_uid() else nuser end)
    order by v.users is null, v.link desc
    limit 1
$$;

-- Значение свойства объекта (см. п. 8 соглашения).
create function dbo.get_val(code varchar, prop varchar, nuser int default null) returns text language sql stable as
$$ select (dbo.val_row(code, prop, nuser)).value $$;

-- То же набором из одной строки с колонкой VALUE (вызывается через exec).
create function dbo.get_val_1(code varchar, prop varchar, nuser int default null) returns table(value text) language sql stable as
$$ select dbo.get_val(code, prop, nuser) $$;

-- Запись значения: set_val 'obj', 'field', 0, 'value'. Объект и свойство должны существовать.
create function dbo.set_val(code varchar, prop varchar, nuser int, val text) returns void language plpgsql as $$
declare
    o int := dbo.obj_id(code);
    p int := dbo.prop_id(prop);
    u int := case when nuser = 0 then dbo.cur_uid() else nuser end;
begin
    if o is null then raise exception 'Объект % не найден', code; end if;
    if p is null then raise exception 'Свойство % не найдено', prop; end if;
    if nuser = 0 and u is null then raise exception 'Пользователь % не зарегистрирован в s_users', session_user; end if;
    update dbo.object_var_values v set value = val
     where v.link_up = o and v.property = p and v.users is not distinct from u;
    if not found then
        insert into dbo.object_var_values (link_up, property, users, value) values (o, p, u, val);
    end if;
end $$;

-- Записи (список ссылок) значения свойства для пользователя (0 — текущий, с откатом на общее).
create function dbo.get_val_rec_user(code varchar, prop varchar, nuser int) returns table(record int) language sql stable as $$
    select r.record from dbo.object_var_records r where r.link_up = (dbo.val_row(code, prop, nuser)).link order by r.link
$$;

create function dbo.get_val_rec(code varchar, prop varchar) returns table(record int) language sql stable as
$$ select * from dbo.get_val_rec_user(code, prop, 0) $$;

-- Лицевые счета текущего пользователя.
create function dbo.corr_user_data() returns table(account int, caccount varchar, name varchar) language sql stable as $$
    select a.account, a.caccount, a.name from dbo.s_user_account a where a.users = dbo.cur_uid() order by a.link
$$;

-- ---------- права ----------
-- Данные принадлежат budget; остальные пользователи (operator) работают через public.
grant usage on schema dbo to public;
grant select, insert, update, delete on all tables in schema dbo to public;
grant usage, select on all sequences in schema dbo to public;
alter default privileges in schema dbo grant select, insert, update, delete on tables to public;
alter default privileges in schema dbo grant usage, select on sequences to public;
