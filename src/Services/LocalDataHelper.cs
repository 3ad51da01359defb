/*
 * Declares LocalDataHelper, a class whose only member is a parameterless constructor; it carries
 * no state or behaviour.
 */
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;
using MivoTro.ApiProviders;
using Xamarin.Forms;
using MivoTro.Enums;


namespace MivoTro.Services
{
    public class LocalDataHelper
    {
        public LocalDataHelper()
        {

        }
}
}
