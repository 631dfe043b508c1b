namespace PribeVio.Configurator;

/// <summary>A content page read through dot paths (<c>offer.cart.title</c>).</summary>
public interface IContentPage
{
    string Text(string key);
    IReadOnlyList<string> List(string key);
    T? Section<T>(string key) where T : class;
}
