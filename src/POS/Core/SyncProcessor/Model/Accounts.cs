/*
 * Builds SQL text that adds each account's net payment change from the tmp_sales table in the
 * schema named by dbName to accounts.cur_amt. The name is concatenated straight into the
 * statement.
 */
namespace POS.Core.SyncProcessor.Model
{
    public  class Accounts
    {
        public static string SyncSalesAccountsUpdate(string dbName = "main")
        {
            // Payments are summed per account in three cases. A synced sale whose is_deleted flag
            // changed adds pay_amt if now live and subtracts it if now deleted. A live sale not
            // yet in sales adds pay_amt. For example, a synced 30 sale now deleted plus a new 50
            // sale raises cur_amt by 20.
            var str = @"with tmp_update as ( select 
                tmp.account_fingerprint,
                tmp.pay_amt,
                tmp.is_deleted
            from " + dbName + @".tmp_sales as tmp
            inner join sales on tmp.fingerprint = sales.fingerprint
            and tmp.is_deleted != sales.is_deleted
            where sales.is_synced = 1			
            ),
            tmp_insert as (
            select 
                tmp.account_fingerprint,
                tmp.pay_amt
            from " + dbName + @".tmp_sales as tmp
            left join sales on tmp.fingerprint = sales.fingerprint 
            where sales.id is null
            and tmp.is_deleted = 0),
            
            tmp_accts_all as (
                select account_fingerprint, pay_amt from tmp_update where is_deleted = 0
                union all
                select account_fingerprint, -pay_amt from tmp_update where is_deleted = 1
                union all
                select account_fingerprint, pay_amt from tmp_insert
            ),
            tmp_accts as (select account_fingerprint, sum(pay_amt) as pay_amt from tmp_accts_all group by account_fingerprint)
            update accounts set cur_amt = cur_amt + (
                        select pay_amt
                        from tmp_accts
                        where account_fingerprint = accounts.fingerprint)
            where fingerprint in (select account_fingerprint from tmp_accts); ";
            
            return str;
        }
    }
}
