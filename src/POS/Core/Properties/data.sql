-- Template database: a new user database (data.db) and the sync side database start as a copy.
create table settings(key text primary key, value text, remark text);
insert into settings(key, value, remark) values ('show_ad', '1', '显示广告'), ('useCardReader', '0', '读卡器类型'), ('show_novice', '1', '显示首页引导');
create table clerks(id integer primary key autoincrement, uid integer, name text, phone text, employee_number text, password text, privilege text,
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0, fingerprint text not null default '');
create table storeinfo(id integer primary key autoincrement, guid text, name text, addr text, industry text, contacter text, tel text, phone text, qq text, wechat text,
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0,
  fingerprint text not null default '', discount_settings text, settings text);
create table types(id integer primary key autoincrement, name text, sortno integer, is_deleted integer default 0, is_synced integer default 0, fingerprint text not null default '');
create table units(id integer primary key autoincrement, name text, is_deleted integer default 0, is_synced integer default 0, fingerprint text not null default '');
create table suppliers(id integer primary key autoincrement, name text not null, contacter text default '', tel text default '', mobile text default '', birthday text default '',
  wechat text default '', qq text default '', mail text default '', addr text default '', postcode text default '', init_amt real default 0.0, cur_amt real default 0.0,
  disc real default 1.0, createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0,
  is_synced integer default 0, fingerprint text not null default '', remark text, create_by text, revise_by text);
create table goods(id integer primary key autoincrement, name text not null, pinyin text default '', code text default '', supplier_id integer default 0, unit_id integer default 0,
  type_id integer default 0, pur_price real default 0.0, sale_price real default 0.0, vip_price real default 0.0, cur_stock real default 0.0, init_stock real default 0.0,
  init_price real default 0.0, init_amt real default 0.0, min_stock real default 0.0, max_stock real default 0.0, has_image integer default 0,
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0,
  fingerprint text not null default '', first_letters text default '', packing text);
create index idx$goods$fingerprint on goods(fingerprint);
insert into goods(name, pinyin, code, fingerprint, first_letters) values ('直接收款', 'zhijieshoukuan', '', '0f6a0a9b2b7e4c5d8e9f0a1b2c3d4e5f', 'zjsk');
create table images(id integer primary key autoincrement, good_fingerprint text default '', url text default '', local_url text default '',
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0, fingerprint text not null default '');
create table accounts(id integer primary key autoincrement, name text, in_out integer, init_amt real default 0.0, cur_amt real default 0.0,
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0, fingerprint text not null default '');
insert into accounts(id, name, in_out, createtime, fingerprint) values (1, '现金', 1, '2000-01-01 00:00:00', '1b4f0e9851971998e732078544c96b36'),
  (6, '会员卡', 6, '2000-01-01 00:00:00', '920a797d51c97d1ffa1f5a0c492196a9'), (7, '微信(扫码付)', 7, '2000-01-01 00:00:00', 'd95816089e08b0829ce6cea87d1872d0'),
  (8, '支付宝(扫码付)', 8, '2000-01-01 00:00:00', '2697a5e3a8661048075bc86f8374e2a8'), (99, '组合支付', 99, '2000-01-01 00:00:00', '0b57cac2bd60d82d7e814144dd7bee30');
create table sales(id integer primary key autoincrement, uid integer not null default 0, opt_date date not null, code text default '', in_out integer default 1,
  supplier_fingerprint text not null default '', bill_amt real default 0.0, disc_amt real default 0.0, disc real default 1, pay_amt real default 0.0, owe_amt real default 0.0,
  change_amt real default 0.0, remark text default '', account_fingerprint text not null default '', createtime timestamp default (datetime('now', 'localtime')),
  revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0, sync_at timestamp default '2000-01-01 00:00:00',
  fingerprint text not null default '', vipid integer, vipname text, vipmobile text);
create index idx$sales$fingerprint on sales(fingerprint);
create table sale_items(id integer primary key autoincrement, good_fingerprint text default '' not null, in_out integer default 1 not null, oprice real default 0.0,
  disc real default 1, price real default 0.0, qty real default 0.0, amt real default 0.0, remark text default '', is_deleted integer default 0, is_synced integer default 0,
  fingerprint text default '' not null, sale_fingerprint text default '1' not null, item_disc real default 1, mprice real);
create table sale_blend_pays(id integer primary key autoincrement, pay_amt real default 0, acct_id integer, acct_fingerprint text, sale_id integer, sale_fingerprint text, fingerprint text, remark text);
create table tmp_sales(id integer primary key autoincrement, uid integer not null default 0, opt_date date not null, code text default '', in_out integer default 1,
  supplier_fingerprint text not null default '', bill_amt real default 0.0, disc_amt real default 0.0, disc real default 1, pay_amt real default 0.0, owe_amt real default 0.0,
  change_amt real default 0.0, remark text default '', account_fingerprint text not null default '', createtime timestamp default (datetime('now', 'localtime')),
  revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, fingerprint text not null default '', vipid integer, vipname text, vipmobile text);
create table tmp_saleitems(id integer primary key autoincrement, good_fingerprint text default '' not null, in_out integer default 1 not null, oprice real default 0.0,
  disc real default 1, price real default 0.0, qty real default 0.0, amt real default 0.0, remark text default '', is_deleted integer default 0,
  fingerprint text default '' not null, sale_fingerprint text default '1' not null, item_disc real default 1, mprice real);
create table record_bills(id integer primary key autoincrement, info text, createtime timestamp default (datetime('now', 'localtime')),
  revisetime timestamp default (datetime('now', 'localtime')), sync_at timestamp default '2000-01-01 00:00:00', uid integer, is_deleted integer not null default 0,
  is_synced integer not null default 0, fingerprint text not null default '');
create table inventories(id integer primary key autoincrement, uid integer not null default 0, opt_date date, code text default '', remark text default '',
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', is_deleted integer default 0, is_synced integer default 0,
  fingerprint text not null default '', deal_type integer not null default 0);
create table shifthistories(id integer primary key autoincrement, uid integer, employee_number text, name text, begin_date timestamp, end_date timestamp, sales_amt real,
  pay_amt real, vip_charge real, cash_amt real, remark text, create_by text, create_at timestamp default (datetime('now', 'localtime')), revise_by text, revise_at timestamp,
  is_synced integer not null default 0, fingerprint text not null default '');
create table templates(template_id integer primary key autoincrement, html text not null, is_deleted int default 0 not null, is_synced int default 0 not null,
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', fingerprint text default '' not null, is_default integer not null default 0);
insert into templates(html, fingerprint, is_default) values
  ('<div class=''slide-show''><div class=''slide-img''><img src=''{picture_path}'' /></div><p>{comments}</p></div>', 'fb9944f8cda14b1d335b92753ed466a6', 1),
  ('<div class=''ad2_container''><img src=''{picture_path}'' style=''width:100%;height:100%;'' /><div class=''ellipse''><div><p>{comments}</p></div></div></div>', 'b39a980c23040523ea9743ef9dcd1fa9', 1),
  ('<img src=''{picture_path}'' style=''width:100%;height:100%;'' />', '3a3a66bcf009e7a622b4773704599f11', 1);
create table advertisements(id integer primary key autoincrement, template_id integer not null, picture_path_pc text not null, picture_path_mobile text not null, comments text,
  start_time timestamp not null default (datetime('now', 'localtime')), end_time timestamp, is_deleted integer not null default 0, is_synced integer not null default 0,
  createtime timestamp default (datetime('now', 'localtime')), revisetime timestamp default '2000-01-01 00:00:00', fingerprint text not null default '', is_default integer not null default 0);
create table poster(id integer primary key autoincrement, img text, change_time timestamp, orderIndex integer default 0, url text, start_date timestamp, end_date timestamp,
  is_del integer not null default 0);
create table upgradelist(id integer primary key autoincrement, version text, sql text, sortno int);
insert into upgradelist(version, sql, sortno) values
  ('2.0.0.0', 'create index if not exists idx$sale_items$sale_fingerprint on sale_items(sale_fingerprint);', 1),
  ('2.0.0.0', 'create index if not exists idx$accounts$fingerprint on accounts(fingerprint);', 2);
create index idx$sale_items$sale_fingerprint on sale_items(sale_fingerprint);
create index idx$accounts$fingerprint on accounts(fingerprint);
