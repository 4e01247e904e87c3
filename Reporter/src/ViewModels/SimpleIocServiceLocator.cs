using System;
using System.Collections.Generic;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Reporter.ViewModels
{
    /// <summary>
    /// Serves ServiceLocator from SimpleIoc, whose .NET Standard build does not implement
    /// IServiceLocator itself.
    /// </summary>
    public class SimpleIocServiceLocator : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key)
        {
            return key == null ? SimpleIoc.Default.GetInstance(serviceType) : SimpleIoc.Default.GetInstance(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return SimpleIoc.Default.GetAllInstances(serviceType);
        }
    }
}
