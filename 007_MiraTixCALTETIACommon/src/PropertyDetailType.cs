/*
 * Five input kinds for a detail: text, select, date, numeric, currency.
 */
namespace MiraTix.CALTETIA.Common
{
    public enum PropertyDetailType
    {
        TextInput,
        SelectInput,
        DateInput,
        NumericInput,
        CurrencyInput
    }
}
