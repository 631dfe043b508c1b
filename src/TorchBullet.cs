namespace PribeVio.Configurator;

/// <summary>
/// Which torch bullet the review's not-included list shows. <see cref="None"/>, the default, shows
/// none: the order carries the torch.
/// </summary>
public enum TorchBullet
{
    None,
    NotOffered,
    Tig,
    Plain,
    Own,
}
