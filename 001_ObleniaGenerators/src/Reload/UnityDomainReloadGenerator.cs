/*
 * Emits a partial for each class marked with the emitted ReloadAttribute. The partial holds a
 * static method that Unity runs after assemblies load, and that method assigns each collected
 * static field its initializer again. Static fields thus start from their declared values on each
 * load, even when no domain reload clears them. The attribute source is added at
 * post-initialization, targets are gathered into ReloadClassInfo objects and collected, and
 * GenerateSource writes one file per class. IsPartial is shared with the analyzer, which flags
 * classes this partial could not attach to.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Oblenia.Generators.Reload
{
    [Generator]
    internal class UnityDomainReloadGenerator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            context.RegisterPostInitializationOutput(PostInitOutput);
            // Only classes bearing the emitted attribute are collected; the info reads the fields
            // of every class declaration of the target.
            IncrementalValueProvider<ImmutableArray<ReloadClassInfo>> gen = context.SyntaxProvider
                .ForAttributeWithMetadataName("Oblenia.Generators.ReloadAttribute", 
                    IsGenerationTarget, GetTarget)
                .Where(obj => obj != null)
                .Collect();
            context.RegisterSourceOutput(gen, GenerateSource);
        }
        
        private bool IsGenerationTarget(SyntaxNode node, CancellationToken token)
        {
            return true;
        }

        /// <summary>
        /// The target is the attributed class itself, and its symbol and semantic model are handed
        /// to ReloadClassInfo.
        /// </summary>
        private ReloadClassInfo GetTarget(GeneratorAttributeSyntaxContext ctx, CancellationToken token)
        {
            var typeSymbol = ctx.TargetSymbol as ITypeSymbol;
            var model = ctx.SemanticModel;
            return new ReloadClassInfo(typeSymbol, model);
        }

        private void GenerateSource(SourceProductionContext ctx, ImmutableArray<ReloadClassInfo> classes)
        {
            try
            {
                // One builder is reused for every class and cleared after each file; otherwise the
                // Insert(0, ...) calls below would prepend to earlier classes' text.
                var sb = new StringBuilder();
                foreach (ReloadClassInfo cls in classes)
                {
                    sb.AppendLine(cls.AccessModifier.ToLower() + " partial class " + cls.Name + "\n{");
                    // Unity invokes the method once assemblies are loaded, at runtime start.
                    sb.AppendLine("\t[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]");
                    sb.AppendLine("\tprivate static void ReloadStatics_Generated()\n\t{");
                    
                    if (cls.ReloadFields != null)
                    {
                        foreach (ReloadFieldInfo? field in cls.ReloadFields)
                        {
                            if (field == null)
                                continue;
                            // For a field count with initializer 0, this writes the line count =
                            // 0; inside the method.
                            sb.AppendLine("\t\t" + field.Name + " = " + field.Initializer + ";");
                        }
                    }
                    
                    sb.AppendLine("\t}");
                    sb.AppendLine("}");
                    if (!string.IsNullOrWhiteSpace(cls.Namespace))
                    {
                        // The namespace is wrapped around the class first, so the using directives
                        // inserted at position 0 afterwards land above it, where C# requires them.
                        sb.Insert(0, "namespace " + cls.Namespace + "\n{\n");
                        sb.AppendLine("}");
                    }

                    if (cls.ReloadFields != null)
                    {
                        // Collecting into a set emits each namespace once, even when several
                        // fields share it.
                        var namespaces = new HashSet<string>(cls.ReloadFields.Select(x => x.TypeNameSpace).Where(x => !string.IsNullOrWhiteSpace(x)));
                        foreach (string name in namespaces)
                        {
                            sb.Insert(0, "using " + name + ";\n");
                        }
                    }

                    // Inserted last so that it ends up first; the emitted attribute and its
                    // load-type enum come from UnityEngine.
                    sb.Insert(0, "using UnityEngine;\n");
                    ctx.AddSource($"{cls.Namespace}.{cls.Name}.Reload.g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
                    sb.Clear();
                }
            }
            catch (Exception e)
            {
                var diag = Diagnostic.Create("ReloadGen", "category",
                    e.ToString(), DiagnosticSeverity.Error, DiagnosticSeverity.Error, true, 0);
                ctx.ReportDiagnostic(diag);
            }
        }

        private void PostInitOutput(IncrementalGeneratorPostInitializationContext context)
        {
            context.AddSource("ReloadAttribute.g.cs", SourceText.From(AttributeText.ReloadAttribute, Encoding.UTF8));
        }

        /// <summary>
        /// Checks only this declaration's modifiers, not other parts of the same type.
        /// </summary>
        public static bool IsPartial(ClassDeclarationSyntax cds)
        {
            return cds.Modifiers.Any(SyntaxKind.PartialKeyword);
        }
    }
}
