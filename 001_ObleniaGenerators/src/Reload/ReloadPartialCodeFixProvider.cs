/*
 * Offers a one-step fix for REL001 that inserts the partial modifier into the flagged class
 * declaration. RegisterCodeFixesAsync attaches an action to each matching diagnostic.
 * AddPartialKeyword locates the class from the diagnostic's span and swaps in a modified node. The
 * batch fixer can then apply the same action across a whole document or solution.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Oblenia.Generators.Reload
{
    [ExportCodeFixProvider(LanguageNames.CSharp)]
    public class ReloadPartialCodeFixProvider : CodeFixProvider
    {
        public override ImmutableArray<string> FixableDiagnosticIds { get; } =
            ImmutableArray.Create(ReloadDiagnosticDescriptors.MustBePartial.Id);

        public override Task RegisterCodeFixesAsync(CodeFixContext context)
        {
            foreach (Diagnostic diag in context.Diagnostics)
            {
                if (diag.Id != ReloadDiagnosticDescriptors.MustBePartial.Id)
                    continue;

                var mainActionName = ReloadDiagnosticDescriptors.MustBePartial.Title.ToString();
                // Using the title as the equivalence key lets fix-all group these actions as one
                // kind.
                var action = CodeAction.Create(mainActionName, x => AddPartialKeyword(context, diag, x), mainActionName);

                context.RegisterCodeFix(action, diag);
            }

            return Task.CompletedTask;
        }

        private static async Task<Document> AddPartialKeyword(CodeFixContext ctx, Diagnostic diag,
            CancellationToken token)
        {
            SyntaxNode? root = await ctx.Document.GetSyntaxRootAsync(token);
            // Without a syntax root the document is returned unchanged.
            if (root == null)
                return ctx.Document;

            ClassDeclarationSyntax def = FindClassDeclaration(diag, root);
            SyntaxToken partialKeyword = SyntaxFactory.Token(SyntaxKind.PartialKeyword);
            ClassDeclarationSyntax newDef =
                def.AddModifiers(partialKeyword); // applies to end of modifiers which is right-before class keyword

            // ReplaceNode returns a new immutable tree, and the document is rebuilt from it.
            SyntaxNode newRoot = root.ReplaceNode(def, newDef);
            return ctx.Document.WithSyntaxRoot(newRoot);
        }

        private static ClassDeclarationSyntax FindClassDeclaration(Diagnostic makePartial, SyntaxNode root)
        {
            TextSpan diagSpan = makePartial.Location.SourceSpan;
            // The analyzer places the diagnostic on the class identifier, so the token found there
            // belongs to that class. Taking the nearest enclosing class declaration keeps a nested
            // class from resolving to its outer class.
            SyntaxNode? node = root.FindToken(diagSpan.Start).Parent;
            if (node == null)
                return null!;

            return node.AncestorsAndSelf().OfType<ClassDeclarationSyntax>().First();
        }

        public override FixAllProvider GetFixAllProvider()
        {
            return WellKnownFixAllProviders.BatchFixer;
        }
    }
}
