-- Замена SQL Server (stubs/SqlServer): объекты БД электронной цифровой подписи (ЭЦП).
-- Их вызывает SignatureService веб-сервиса (KSSmartService/Services/SignatureService.cs):
--   SIGN_GET_SETTINGS                         -> GetCryptoSettings   (идентификатор сертификата и тип провайдера)
--   SIGN_GET_SIGNATURES @cDocCode, @cTable    -> GetSignatures/SetSignatures (наложенные ЭЦП и тексты для подписи)
--   SIGN_SAVE @cDocCode, @nLink, ...          -> SetSignatures       (сохранение проверенной сервисом подписи)
--   SIGN_GET_LEVEL @cObject                   -> GetSignLevel        (сколько подписей нужно документу)
--   SIGN_CHECK_LEVEL @nLevel                  -> CheckSignLevel      (есть ли у пользователя этот уровень подписи)
--   SIGN_SAVE_AUTONOM @nLink, ...             -> SaveAuttonomSign    (подпись автономного файла)
--   SIGN_REVOCATION_LIST                      -> CheckRevocationList (режим проверки и список отозванных)
-- Подписи хранятся по коду документа и link, без ссылок на таблицы документов (их заводит 60_documents.sql).
-- Текст документа для подписи даёт dbo.sign_doc_text(code, link); если её уже определил файл, загруженный раньше
-- (например, с полями документа), здесь она не переопределяется.
set search_path = dbo, public;

-- ---------- настройки (get_val) ----------
-- ЭЦП включена (читает DocumentService.IsUseSigning)
update object_var_values set value = '1' where link_up = dbo.obj_id('NASTR_USE_EDS') and property = dbo.prop_id('CASE_VALUE');

insert into s_objects (code, name, class) values
    ('NASTR_EDS_CERT_ID',   'ЭЦП: идентификатор сертификата (ключа) пользователя', dbo.obj_id('NASTR_CLASS')),
    ('NASTR_EDS_PROVIDER',  'ЭЦП: тип криптопровайдера',                           dbo.obj_id('NASTR_CLASS')),
    ('NASTR_EDS_CRL_MODE',  'ЭЦП: режим проверки подписи (0 — подпись, 1 — и срок сертификата, 2 — и список отозванных)', dbo.obj_id('NASTR_CLASS')),
    ('NASTR_EDS_MAX_LEVEL', 'ЭЦП: число подписей документа по умолчанию',          dbo.obj_id('NASTR_CLASS'));

-- Общие значения; сертификат по умолчанию заглушки криптопровайдера называется SmartBudget (stubs/XCrypt/KeyStore.cs),
-- провайдер 1 (PROV_RSA_FULL): заглушка подписывает RSA/SHA-256.
insert into object_var_values (link_up, property, users, value) values
    (dbo.obj_id('NASTR_EDS_CERT_ID'),   dbo.prop_id('CHAR_VALUE'), null, 'SmartBudget'),
    (dbo.obj_id('NASTR_EDS_PROVIDER'),  dbo.prop_id('INT_VALUE'),  null, '1'),
    (dbo.obj_id('NASTR_EDS_CRL_MODE'),  dbo.prop_id('INT_VALUE'),  null, '2'),
    (dbo.obj_id('NASTR_EDS_MAX_LEVEL'), dbo.prop_id('INT_VALUE'),  null, '2');
-- У оператора свой сертификат
insert into object_var_values (link_up, property, users, value)
select dbo.obj_id('NASTR_EDS_CERT_ID'), dbo.prop_id('CHAR_VALUE'), uid, 'Operator' from s_users where loginame = 'operator';

-- ---------- таблицы ----------
-- Наложенные подписи: документ (код и link), уровень (номер подписи по порядку), подпись PKCS#7 (base64)
-- и сведения о сертификате, которые сервис достал из подписи при проверке.
create table dbo.sign_signatures (
    link        int primary key default nextval('dbo.link_seq'),
    doc_code    varchar(100) not null,
    doc_link    int not null,
    level       int not null,
    signature   text not null,
    signer      varchar(254),
    cert_serial varchar(100),
    cert_thumb  varchar(64),
    sign_date   timestamp not null default localtimestamp,
    users       int,
    status      varchar(254),
    unique (doc_code, doc_link, level)
);
create index on dbo.sign_signatures (doc_code, doc_link);

-- Сколько подписей нужно документу (код объекта или отчёта, squery_object автономного списка).
create table dbo.sign_levels (
    link      int primary key default nextval('dbo.link_seq'),
    object    varchar(100) not null unique,
    max_level int not null
);

-- Уровни подписи пользователя: какую по счёту подпись он вправе наложить (1 — первая, 2 — вторая...).
create table dbo.sign_user_levels (
    link   int primary key default nextval('dbo.link_seq'),
    users  int not null,
    level  int not null,
    unique (users, level)
);

-- Список отозванных сертификатов (серийный номер или отпечаток).
create table dbo.sign_revoked (
    link        int primary key default nextval('dbo.link_seq'),
    serial      varchar(100) not null unique,
    reason      varchar(254),
    revoke_date timestamp not null default localtimestamp
);

-- Автономные (оффлайн) документы: число подписей, сертификаты, подписанный файл, состояние.
create table dbo.sign_autonom (
    link      int primary key default nextval('dbo.link_seq'),
    doc_link  int not null unique,
    sig_count int not null default 0,
    sig_names text,
    file_name text,
    status    varchar(254),
    date      timestamp not null default localtimestamp,
    users     int
);

insert into sign_levels (object, max_level) values ('DOCUMENT_MODE_PRIMARY_IMAGE', 1);
-- budget вправе ставить первую и вторую подписи, operator — только первую
insert into sign_user_levels (users, level)
select uid, l from s_users, generate_series(1, 2) l where loginame = 'budget'
union all
select uid, 1 from s_users where loginame = 'operator';
insert into sign_revoked (serial, reason) values ('00DEADBEEF', 'Пример: компрометация ключа');

-- ---------- функции ----------
-- Текст документа, который подписывается (одинаково для клиента и для проверки на сервере).
do $do$ begin
    if to_regprocedure('dbo.sign_doc_text(varchar, int)') is null then
        create function dbo.sign_doc_text(doc_code varchar, doc_link int) returns text language sql stable as $f$
            select 'Документ: ' || coalesce((select o.name from dbo.s_objects o where upper(o.code) = upper(sign_doc_text.doc_code)), sign_doc_text.doc_code)
                || E'\nКод: ' || sign_doc_text.doc_code
                || E'\nНомер: ' || sign_doc_text.doc_link
        $f$;
    end if;
end $do$;

-- exec SIGN_GET_SETTINGS: сертификат и провайдер текущего пользователя.
create function dbo.sign_get_settings() returns table(cert_id text, provider text) language sql stable as $$
    select coalesce(dbo.get_val('NASTR_EDS_CERT_ID', 'CHAR_VALUE', 0), ''),
           coalesce(nullif(dbo.get_val('NASTR_EDS_PROVIDER', 'INT_VALUE', 0), ''), '0')
$$;

-- exec SIGN_GET_SIGNATURES @cDocCode = 'X', @cTable = '#sign_links' (таблица link int):
-- набор 1 — наложенные подписи документов (колонка link скрыта в форме), набор 2 — link и text для подписи.
create function dbo.sign_get_signatures(cdoccode varchar, ctable varchar) returns setof refcursor language plpgsql as $$
declare
    c1 refcursor := 'sign_list';
    c2 refcursor := 'sign_text';
begin
    drop table if exists "#sign_ids";
    execute format('create temp table "#sign_ids" as select distinct link::int as link from %I', lower(ctable));
    open c1 for
        select s.link, s.doc_link as "Документ", s.level as "Уровень", s.signer as "Подписал",
               s.cert_serial as "Серийный номер", s.sign_date as "Дата подписи", u.name as "Пользователь", s.status as "Состояние"
        from dbo.sign_signatures s
        join "#sign_ids" t on t.link = s.doc_link
        left join dbo.s_users u on u.uid = s.users
        where upper(s.doc_code) = upper(cdoccode)
        order by s.doc_link, s.level;
    return next c1;
    open c2 for
        select t.link, dbo.sign_doc_text(cdoccode, t.link) as text from "#sign_ids" t order by t.link;
    return next c2;
end $$;

-- exec SIGN_SAVE: подпись, уже проверенная сервисом; уровень — следующий по счёту.
create function dbo.sign_save(cdoccode varchar, nlink int, csignature text, csigner varchar, cserial varchar,
                              cthumb varchar, cstatus varchar default null)
returns table(link int, level int) language plpgsql as $$
#variable_conflict use_column
declare
    n int;
    maxl int := dbo.sign_max_level(cdoccode);
    u int := dbo.cur_uid();
begin
    if exists (select 1 from dbo.sign_revoked r where upper(r.serial) in (upper(cserial), upper(cthumb))) then
        raise exception 'Сертификат % (серийный номер %) отозван', csigner, cserial;
    end if;
    if exists (select 1 from dbo.sign_signatures s where upper(s.doc_code) = upper(cdoccode) and s.doc_link = nlink
               and upper(s.cert_thumb) = upper(cthumb)) then
        raise exception 'Документ % уже подписан сертификатом %', nlink, csigner;
    end if;
    select count(*) + 1 into n from dbo.sign_signatures s where upper(s.doc_code) = upper(cdoccode) and s.doc_link = nlink;
    if n > maxl then
        raise exception 'Документ % уже подписан необходимым количеством подписей (%)', nlink, maxl;
    end if;
    if not dbo.sign_user_has_level(n) then
        raise exception 'Пользователь % не имеет % уровня подписи', session_user, n;
    end if;
    return query
    insert into dbo.sign_signatures (doc_code, doc_link, level, signature, signer, cert_serial, cert_thumb, users, status)
    values (cdoccode, nlink, n, csignature, csigner, cserial, cthumb, u, coalesce(cstatus, 'Подпись верна'))
    returning sign_signatures.link, sign_signatures.level;
end $$;

-- Сколько подписей нужно объекту: таблица sign_levels, иначе настройка NASTR_EDS_MAX_LEVEL.
create function dbo.sign_max_level(cobject varchar) returns int language sql stable as $$
    select coalesce((select l.max_level from dbo.sign_levels l where upper(l.object) = upper(cobject)),
                    nullif(dbo.get_val('NASTR_EDS_MAX_LEVEL', 'INT_VALUE', 0), '')::int, 1)
$$;

-- Есть ли у текущего пользователя уровень подписи.
create function dbo.sign_user_has_level(nlevel int) returns boolean language sql stable as $$
    select exists (select 1 from dbo.sign_user_levels l where l.users = dbo.cur_uid() and l.level = nlevel)
$$;

-- exec SIGN_GET_LEVEL @cObject = 'X': число подписей объекта (скаляр).
create function dbo.sign_get_level(cobject varchar) returns int language sql stable as
$$ select dbo.sign_max_level(cobject) $$;

-- exec SIGN_CHECK_LEVEL @nLevel = N: ok = 1/0 и текст для пользователя.
create function dbo.sign_check_level(nlevel int) returns table(ok int, message text) language sql stable as $$
    select case when dbo.sign_user_has_level(nlevel) then 1 else 0 end,
           case when dbo.sign_user_has_level(nlevel) then ''
                else format('Пользователь %s не имеет %s уровня подписи.', session_user, nlevel) end
$$;

-- exec SIGN_SAVE_AUTONOM: число подписей, сертификаты и файл автономного документа; «готов к отправке».
create function dbo.sign_save_autonom(nlink int, nsigncount int, ccertids text, cfilename text) returns void language plpgsql as $$
#variable_conflict use_column
begin
    if nlink is null then raise exception 'Не задан документ'; end if;
    if nsigncount is null or nsigncount < 1 then raise exception 'Неверное число подписей %', nsigncount; end if;
    update dbo.sign_autonom a set sig_count = nsigncount, sig_names = ccertids, file_name = cfilename,
           status = 'Готов к отправке', date = localtimestamp, users = dbo.cur_uid()
     where a.doc_link = nlink;
    if not found then
        insert into dbo.sign_autonom (doc_link, sig_count, sig_names, file_name, status, users)
        values (nlink, nsigncount, ccertids, cfilename, 'Готов к отправке', dbo.cur_uid());
    end if;
end $$;

-- exec SIGN_REVOCATION_LIST: режим проверки (NASTR_EDS_CRL_MODE) и отозванные сертификаты через запятую.
create function dbo.sign_revocation_list() returns table(mode text, list text) language sql stable as $$
    select coalesce(nullif(dbo.get_val('NASTR_EDS_CRL_MODE', 'INT_VALUE', 0), ''), '1'),
           coalesce((select string_agg(r.serial, ',' order by r.link) from dbo.sign_revoked r), '')
$$;

grant select, insert, update, delete on dbo.sign_signatures, dbo.sign_levels, dbo.sign_user_levels,
    dbo.sign_revoked, dbo.sign_autonom to public;
