/*
 * Generates a property and change event on the field's partial class for every field marked with
 * the emitted ObservablePropertyAttribute. Initialize first registers the attribute's source. It
 * then has Roslyn find each field carrying the attribute by its full metadata name. GetTarget
 * turns each field symbol into an ObservablePropertyInfo, and Collect hands them all at once to
 * GenerateSource, which writes one file per field. An exception during output becomes one error
 * diagnostic instead of a generator failure.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using System;
using System.Collections.Immutable;
using System.Text;
using System.Threading;

namespace Oblenia.Generators
{
    [Generator(LanguageNames.CSharp)]
    internal class ObservablePropertyGenerator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            // The attribute is added as source in the compilation itself, which lets user code
            // name it and lets the metadata-name lookup below resolve it.
            context.RegisterPostInitializationOutput(PostInitOutput);
            IncrementalValueProvider<ImmutableArray<ObservablePropertyInfo>> gen = context.SyntaxProvider
                .ForAttributeWithMetadataName(ObservablePropertyText.FullyQualifiedName, 
                    IsGenerationTarget, GetTarget).Where(obj => obj != null).Collect();
            context.RegisterSourceOutput(gen, GenerateSource);
        }

        /// <summary>
        /// Accepts every node, since the attribute's own AttributeUsage already limits targets to
        /// fields.
        /// </summary>
        private bool IsGenerationTarget(SyntaxNode node, CancellationToken token)
        {
            return true;
        }
        
        private ObservablePropertyInfo GetTarget(GeneratorAttributeSyntaxContext ctx, CancellationToken token)
        {
            var typeSymbol = ctx.TargetSymbol.ContainingType;
            var fieldSymbol = ctx.TargetSymbol as IFieldSymbol;
            var privateSetter = false;
            // The flag comes from the first attribute with ObservableProperty in its name that has
            // an argument, e.g. [ObservableProperty(true)] gives ConstructorArguments[0] = true;
            // with no such argument the setter stays public.
            foreach(var att in ctx.TargetSymbol.GetAttributes())
            {
                if (!att.AttributeClass.Name.Contains("ObservableProperty"))
                    continue;
                var arguments = att.ConstructorArguments;
                if (!arguments.IsDefaultOrEmpty)
                {
                    privateSetter = (bool) arguments[0].Value;
                    break;
                }

                var namedArguments = att.NamedArguments;
                if (!namedArguments.IsDefaultOrEmpty)
                {
                    privateSetter = (bool) namedArguments[0].Value.Value;
                    break;
                }
            }
            
            return new ObservablePropertyInfo(fieldSymbol, typeSymbol, privateSetter);
        }
        
        private void GenerateSource(SourceProductionContext ctx
            , ImmutableArray<ObservablePropertyInfo> observables)
        {
            try
            {
                foreach (var obs in observables)
                {
                    var generated = ObservablePropertyText.GetObservableProperty(obs);
                    // Hint names combine namespace, type and property, so same-named types in
                    // different namespaces don't collide; a hint name can't hold < or >.
                    ctx.AddSource($"{obs.ContainingNamespace}.{obs.ContainingType.Replace('<', '{').Replace('>', '}')}.{obs.PropertyName}.g.cs",
                        SourceText.From(generated, Encoding.UTF8));
                }
            }
            catch (Exception e)
            {
                // Created without a location, so the error carries the full exception text but
                // points at no source line.
                var diag = Diagnostic.Create("ObservableProperty", "Oblenia.Generators",
                    e.ToString(), DiagnosticSeverity.Error, DiagnosticSeverity.Error, true, 0);
                ctx.ReportDiagnostic(diag);
            }
        }

        private void PostInitOutput(IncrementalGeneratorPostInitializationContext context)
        {
            context.AddSource("ObservablePropertyAttribute.g.cs",
                SourceText.From(ObservablePropertyText.ObservableAttribute, Encoding.UTF8));
        }
    }
}
