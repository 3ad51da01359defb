/*
 * A page that is IDisposable and reports through a read-only IsAutoDispose whether it disposes
 * automatically.
 */
using System;
namespace MivoTro.Core
{
    public interface IAutoDisposablePage : IDisposable
    {
        bool IsAutoDispose { get; }
    }
}
