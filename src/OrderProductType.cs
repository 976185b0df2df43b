/*
 * The kinds of product that can be ordered: a storybook or page prints.
 */
namespace Obvivia.Reseller.SOLVATEC
{
    public enum OrderProductType { Storybook, PagePrints }
}
