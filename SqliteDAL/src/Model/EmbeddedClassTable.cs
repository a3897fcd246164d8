/*
 * Declares a table whose fields are class instances: Money, and Order, which holds an Address that
 * inherits its AddressId field from AddressBase. Program saves one such row and reads back every
 * nested value.
 */
using SqliteORM;

namespace SqliteDAL.Model
{
    [Table]
    public class EmbeddedClassTable : TableBase<EmbeddedClassTable>
    {
        [PrimaryKey(true)]
        public long Id;

        [Field]
        public Money Amount;

        [Field]
        public Order Order;
    }


    public class Money
    {
        [Field]
        public long Value;
        [Field]
        public string CurrencyCode;
    }

    public class Order
    {
        [Field]
        public int OrderId { get; set; }

        [Field]
        public Address Address { get; set; }
    }

    public abstract class AddressBase
    {
        [Field]
        public long AddressId { get; set; }
    }
    public class Address : AddressBase
    {
        [Field]
        public string Line1;
    }
}
