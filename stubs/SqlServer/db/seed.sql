-- Замена SQL Server (stubs/SqlServer): начальные данные БД SmartBudget для PostgreSQL 15 (после schema.sql).
-- Пользователи, классы, свойства и настройки, которые читают get_val/get_val_1/get_val_rec_user/corr_user_data.
-- link-и начальных данных < 1000; новые строки берут link из dbo.link_seq (с 1000).
set search_path = dbo, public;

insert into s_users (uid, loginame, name, gid) values
    (1, 'budget',   'Бюджетов Иван Петрович', 0),
    (2, 'operator', 'Операторова Мария Ивановна', 0);

-- Классы
insert into s_objects (link, code, name) values
    (1, 'PROPERTY_CLASS',      'Свойства'),
    (2, 'NASTR_CLASS',         'Настройки'),
    (3, 'DOCUMENT_CLASS',      'Документы'),
    (4, 'DOCUMENT_GZ_CLASS',   'Документы госзаказа'),
    (5, 'DICTIONARY_CLASS',    'Справочники'),
    (6, 'AUTO_OPERATOR_CLASS', 'Автоматические операции'),
    (7, 'SQUERY_CLASS',        'Отчёты'),
    (8, 'PROJECT_CLASS',       'Проект');

-- Свойства (второй аргумент get_val/set_val) и объекты отчётов
insert into s_objects (link, code, name, class) values
    (20, 'CHAR_VALUE',               'Строковое значение', 1),
    (21, 'DATE_VALUE',               'Значение-дата', 1),
    (22, 'BIT_VALUE',                'Логическое значение', 1),
    (23, 'CASE_VALUE',               'Значение-выбор', 1),
    (24, 'INT_VALUE',                'Целое значение', 1),
    (25, 'RELEASE_NUMBER',           'Номер выпуска', 1),
    (26, 'USED_VALUES_02',           'Выбранные значения', 1),
    (27, 'EXECUTE_SQL_OBJECTS',      'SQL, выполняемый при сохранении', 1),
    (28, 'SQL_PRINT',                'SQL печати', 1),
    (29, 'PRINT_SELECT_RECORDS_SQL', 'SQL печати выбранных записей', 1),
    (30, 'OPEN_CODE',                'Код открытия', 1),
    (31, 'CLOSE_CODE',               'Код закрытия', 1),
    (32, 'NASTR_CHAR_TRANSLATE',     'Замена символов при выгрузке', 1),
    (33, 'MSG_SEL_NONE',             'Сообщение: ничего не выбрано', 1),
    (34, 'MSG_SEL_ONE',              'Сообщение: выбрана одна запись', 1),
    (35, 'MSG_SEL_SOME',             'Сообщение: выбрано несколько записей', 1),
    (36, 'MSG_SEL_ALL',              'Сообщение: выбраны все записи', 1),
    (37, 'NASTR_OPER_SORT',          'Вид операции платёжного поручения', 1),
    (40, 'SQUERY_USE_VARIANT',       'Использовать варианты отчёта', 1),
    (41, 'SQUERY_USER_VARIANT',      'Вариант отчёта пользователя', 7),
    (42, 'SQUERY_NASTR_VALUE',       'Значение параметра отчёта', 1),
    (43, 'SQUERY_OTBOR_VALUE',       'Значение отбора', 1),
    (44, 'SQUERY_OTBOR_CHECK',       'Признак отбора', 1),
    (45, 'QUERY_OTBOR_VALUE',        'Значение отбора (старые отчёты)', 1),
    (46, 'QUERY_OTBOR_CHECK',        'Признак отбора (старые отчёты)', 1),
    (47, 'SQUERY_FIELD_CODE',        'Код поля группировки', 1),
    (48, 'SQUERY_USER',              'Пользовательские запросы', 7),
    (49, 'SQUERY_FILTER',            'Фильтр отчёта', 7),
    (50, 'SQUERY_USER_OTBOR',        'Отбор пользователя', 7),
    (51, 'SQUERY_OTBOR',             'Отбор отчёта', 7),
    (52, 'QUERY_OTBORS',             'Отборы (старые отчёты)', 7),
    (53, 'QUERY_FILTER',             'Фильтр (старые отчёты)', 7);

-- Настройки и справочники (первый аргумент get_val/set_val)
insert into s_objects (link, code, name, class) values
    (100, 'PROJECT',                        'Проект БКС', 8),
    (101, 'NASTR_USE_EDS',                  'Использовать ЭЦП для первичных документов', 2),
    (102, 'NASTR_RASH_DATE',                'Текущая дата расходов', 2),
    (103, 'NASTR_BEGIN_DATE',               'Начало периода', 2),
    (104, 'NASTR_END_DATE',                 'Конец периода', 2),
    (105, 'NASTR_RASH_CHANGE_DATE',         'Менять текущую дату', 2),
    (106, 'NASTR_SHOW_DOC_SPISOK',          'Показывать список документов', 2),
    (107, 'NASTR_REPORT_EDIT_VARIANT',      'Быстрое редактирование варианта отчёта', 2),
    (108, 'NASTR_TREE_GROUP_RELATION',      'Группы только своего варианта', 2),
    (109, 'NASTR_DEFAULT_PERSONAL_ACCOUNT', 'Лицевой счёт по умолчанию', 2),
    (110, 'NASTR_REPORT_USER_DOL',          'Должность исполнителя', 2),
    (111, 'NASTR_REPORT_USER_MAKER',        'Исполнитель', 2),
    (112, 'NASTR_REPORT_USER_PHONE',        'Телефон исполнителя', 2),
    (113, 'NASTR_XL_SHABLON',               'Шаблон Excel', 2),
    (120, 'DICTIONARY_PERSONAL_ACCOUNT',    'Лицевые счета', 5),
    (121, 'DICTIONARY_ACCOUNT_SORT',        'Виды счетов', 5),
    (122, 'REFERENCE_ACC_SORT',             'Связь счетов с видами', 5),
    (123, 'COLUMN_DICT_CORR_FIO_BOSS',      'ФИО руководителя', 5),
    (124, 'COLUMN_DICT_CORR_FIO_BUH',       'ФИО главного бухгалтера', 5),
    (125, 'COLUMN_DICT_IMNS_SONO',          'Код СОНО', 5);

-- Общие значения (users is null) и значения пользователя budget (uid 1)
insert into object_var_values (link, link_up, property, users, value) values
    (200, 100, 25, null, '1.0.0'),
    (201, 101, 23, null, '0'),
    (202, 102, 21, null, '2024-01-01'),
    (203, 103, 21, null, '2024-01-01'),
    (204, 104, 21, null, '2024-12-31'),
    (205, 105, 22, null, '0'),
    (206, 106, 23, null, '1'),
    (207, 107, 22, null, '0'),
    (208, 108, 22, null, '0'),
    (209, 110, 20, null, 'Специалист'),
    (210, 111, 20, 1,    'Бюджетов И. П.'),
    (211, 112, 20, 1,    '+7 000 000-00-00'),
    (212, 109, 26, 1,    '');

-- Лицевые счета пользователя budget; счёт по умолчанию — 101 (записи значения 212)
insert into s_user_account (link, users, account, caccount, name) values
    (300, 1, 101, '1', 'Лицевой счёт 101'),
    (301, 1, 102, '2', 'Лицевой счёт 102');
insert into object_var_records (link, link_up, record) values (310, 212, 101);
