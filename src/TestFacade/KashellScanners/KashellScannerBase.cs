/*
 * Generic base for scanners that build a transport message property set of type TPropertySet.
 * Subclasses decide which command-line parameters they accept, how they scan and which interceptor
 * type is stamped on the set.
 */
using Enterprise.Common;
using Enterprise.Kashell.Implementation;
using Enterprise.Kashell.Interface;
using InterceptorContext.MessageProperties;
using System;
using InterceptorContext;

namespace Renvilia.TestFacade.KashellScanners
{
    internal abstract class KashellScannerBase<TPropertySet> : IKashellScanner
        where TPropertySet : InterceptorContext.MessageProperties.MessagePropertiesBase, new()
    {
        protected ScannerApiArguments Arguments { get; }

        protected KashellScannerBase(ScannerApiArguments arguments)
        {
            Arguments = arguments;
        }

        public abstract bool CanHandle(KashellScannerParameters item);

        public abstract ScanOperationResult Handle(KashellScannerParameters item);

        protected abstract InterceptorType InterceptorType { get; }

        /// <summary>
        /// From and To are set only when their keys are present, while Subject falls back to the
        /// subject argument. Example: with no subject key and subject "mail1.eml", Subject becomes
        /// "mail1.eml"; with a subject key valued Test, it becomes "Test".
        /// InitializeUninitializedProperties runs last, after these fields and Size are set.
        /// </summary>
        protected TPropertySet CreateMessagePropertySet( CommandLineParameters commandLineParameters, string subject, long size )
        {
            TPropertySet result = new TPropertySet();

            InitializePropertyIfSpecified( commandLineParameters, ( parameter ) => result.From = parameter, RenviliaCommandLineConstants.KeyFrom );
            InitializePropertyIfSpecified( commandLineParameters, ( parameter ) => result.To = parameter, RenviliaCommandLineConstants.KeyTo );
            InitializePropertyIfSpecified( commandLineParameters, ( parameter ) => result.Subject = parameter, RenviliaCommandLineConstants.KeySubject, subject );

            result.InterceptorType = this.InterceptorType;
            result.Size = size;

            TestMessageHelper.InitializeUninitializedProperties(result);

            return result;
        }

        /// <summary>
        /// A command-line value wins over the fallback. With no key and a blank fallback, the
        /// setter is not called.
        /// </summary>
        private static void InitializePropertyIfSpecified( CommandLineParameters commandLineParameters, Action<string> setProperty, string parameterName, string defaultValue = null )
        {
            if ( commandLineParameters.Keys.ContainsKey( parameterName ) )
            {
                setProperty( commandLineParameters.Keys[ parameterName ] );
            }
            else if ( !defaultValue.IsNullOrWhiteSpace() )
            {
                setProperty( defaultValue );
            }
        }
    }
}
