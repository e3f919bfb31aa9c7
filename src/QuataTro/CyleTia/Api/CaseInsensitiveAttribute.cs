/*
 * Marker attribute that carries no data; it may be placed once on a property or field and is
 * inherited by derived members.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace QuataTro.CyleTia.Api
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class CaseInsensitiveAttribute : Attribute {}
}
