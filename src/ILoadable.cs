/*
 * Builds a value of type T from a parsed JSON value (JVal).
 */
namespace RalsaFen;

public interface ILoadable<T>
{
    T Load(JVal json);
}
