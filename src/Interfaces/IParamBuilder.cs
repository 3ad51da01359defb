/*
 * Fluent builder of keyed parameters: every overload returns the builder, so calls can chain, and
 * a DateTime can be added whole, as a date only or as a time only.
 */
using System;

namespace MivoTro.Interfaces
{
    public interface IParamBuilder
    {
        IParamBuilder AddParam(string key, string value);

        IParamBuilder AddParam(string key, bool value);

        IParamBuilder AddParam(string key, int value);

        IParamBuilder AddParam(string key, float value);

        IParamBuilder AddParam(string key, double value);

        IParamBuilder AddParam(string key, DateTime value);

        IParamBuilder AddDateParam(string key, DateTime value);

        IParamBuilder AddTimeParam(string key, DateTime value);
    }
}
