/*
 * Generates C# source text for per-type copy extension methods and, separately, records or
 * compares the leaf values of an object graph through reflection. Both walk the instance fields of
 * a type and use NeedSubCopy to decide whether a field's type is entered recursively or treated as
 * a single value, so the two paths agree on which types count as nested objects. CreateStatic
 * writes one method per reachable sub-copy type into a shared CStringBuilder and uses a shared set
 * so each type is emitted once. CompareEverything first records values into a list; a later call
 * with that list checks the same fields in the same order and logs each difference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class CClassCopyGenerator
{
    /// <summary>
    /// Strips every array level, so int[][] yields int, and a non-array type is returned as is.
    /// </summary>
    private static Type GetElementWithinArray(Type MyType)
    {
        if (MyType.IsArray)
            return GetElementWithinArray(MyType.GetElementType());
        return MyType;
    }

    /// <summary>
    /// A type qualifies when the first character of its simple name is 'S' or 'C' and the second is
    /// uppercase, and neither that name nor the dotted nested path is in the exclusion list.
    /// Structs pass only with ForArray true: a struct named SFoo gives false when tested as a field
    /// type but true when it is an array's innermost element.
    /// </summary>
    private static bool NeedSubCopy(Type MyType, bool ForArray = false)
    {
        string TypeName = MyType.Name;
        string FullTypePath = GetFullClassPath(MyType);

        return
            (MyType.IsClass || ForArray) &&
            ((CToo.GetChar(TypeName, 0) == 'S' || CToo.GetChar(TypeName, 0) == 'C') && CToo.IsUpper(CToo.GetChar(TypeName, 1))) &&
            TypeName != "CPlayerDesc" &&
            TypeName != "CBlendShape" &&
            TypeName != "CStadiumDesc" &&
            TypeName != nameof(CTooIni.CSection) &&
            TypeName != nameof(CTooIni.CEntry) &&
            TypeName != nameof(CTooIni) &&
            TypeName != "CSkinMeshLayer" &&
            TypeName != "CStadium" &&
            TypeName != "CAnim3D" &&
            TypeName != "CCrowdAnimator" &&
            TypeName != "CAnimator" &&
            TypeName != "CObject3D" &&
            TypeName != "CBlendNormalJobManager" &&
            TypeName != "CCustomizeOutfitJobManager" &&
            TypeName != "CMirrorAnimation" &&
            TypeName != "CInterpolableObject3D" &&
            TypeName != "CInterpolation" &&
            TypeName != "SOutfitCfg" &&
            TypeName != "CPlayerBnk" &&
            TypeName != nameof(CGameSys.CIniEntry) &&
            TypeName != nameof(CMenu) &&
            TypeName != nameof(CTooInterface) &&
            TypeName != nameof(CMenuObject3d) &&
            FullTypePath != "CCourt.SObject" &&
            FullTypePath != "CSkinEntity.CBone" &&
            FullTypePath != "CCourt.CSkin" &&
            FullTypePath != "CCourt";
    }

    /// <summary>
    /// Maps built-in types to their C# keywords. It is built on the first GetFullClassPath call
    /// that reaches a top-level type and is reused afterwards.
    /// </summary>
    private static Dictionary<Type, string> m_TypeAlias;
    /// <summary>
    /// Returns the type's name prefixed by each enclosing type's name, so a type CSkin nested in
    /// CCourt gives "CCourt.CSkin". Top-level built-ins come back as keywords, so typeof(int) gives
    /// "int".
    /// </summary>
    private static string GetFullClassPath(Type MyType)
    {
        if (MyType.DeclaringType == null)
        {
            if (m_TypeAlias == null)
            {
                Dictionary<Type, string> Tmp = new Dictionary<Type, string>();

                Tmp.Add(typeof(bool), "bool");
                Tmp.Add(typeof(byte), "byte");
                Tmp.Add(typeof(char), "char");
                Tmp.Add(typeof(decimal), "decimal");
                Tmp.Add(typeof(double), "double");
                Tmp.Add(typeof(float), "float");
                Tmp.Add(typeof(int), "int");
                Tmp.Add(typeof(long), "long");
                Tmp.Add(typeof(object), "object");
                Tmp.Add(typeof(sbyte), "sbyte");
                Tmp.Add(typeof(short), "short");
                Tmp.Add(typeof(string), "string");
                Tmp.Add(typeof(uint), "uint");
                Tmp.Add(typeof(ulong), "ulong");
                Tmp.Add(typeof(void), "void");

                m_TypeAlias = Tmp;
            }
            string MyAlias;
            if (m_TypeAlias.TryGetValue(MyType, out MyAlias))
                return MyAlias;
            return MyType.Name;
        }
        return GetFullClassPath(MyType.DeclaringType) + '.' + MyType.Name;
    }

    /// <summary>
    /// Appends a method that copies Src's fields into Dst, then recurses for each newly found
    /// sub-copy type after that method's closing brace, so methods are never nested. Only the
    /// outermost call (Sb null) writes the class header and the final brace. AllFoundType is shared
    /// across the recursion, so each type gets one method even when types refer to each other.
    /// Returns all the text built so far.
    /// </summary>
    static public string CreateStatic(Type MyType, string CopyFunctioName = "Copy", CStringBuilder Sb = null
        , HashSet<Type> AllFoundType = null)
    {
        bool RootCall = false;
        if (Sb == null)
        {
            Sb = new CStringBuilder();

            Sb += $"static internal class CPredictionCopy\n" +
                $"{{\n";
            RootCall = true;
        }
        if (AllFoundType == null)
        {
            AllFoundType = new HashSet<Type>();
            // The root is marked as found at once, so a field of its own type does not queue it
            // again.
            AllFoundType.Add(MyType);
        }

        HashSet<Type> AllToProcess = new HashSet<Type>();
        BindingFlags Filter = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        FieldInfo[] AllFields = MyType.GetFields(Filter);

        // Calling GetFullClassPath here also makes sure m_TypeAlias is built before the array
        // branch below reads it.
        Sb += $"\tstatic internal void {CopyFunctioName}(this {GetFullClassPath(MyType)} Dst, {GetFullClassPath(MyType)} Src)\n" +
            $"\t{{\n";

        foreach (FieldInfo ThisField in AllFields)
        {
            Type FieldType = ThisField.FieldType;

            // A blank line separates the generated code of each array field.
            if (FieldType.IsArray)
                Sb += $"\n";

            // Arrays and sub-objects that are copied into keep Dst's own (Dst must already own them,
            // of matching size); any other field is assigned, a class by reference.
            string Assign = $"\t\tDst.{ThisField.Name} = Src.{ThisField.Name};\n";
            if (!FieldType.IsArray && !NeedSubCopy(FieldType, false))
                Sb += Assign;

            string FieldTypeName = FieldType.Name;
            // SingleType stays true only for non-array fields. Array elements get their copy calls
            // inside the emitted loops, so the single-object call further down is skipped for
            // them.
            bool SingleType = true;
            if (FieldType.IsArray)
            {
                Type ArrayType = GetElementWithinArray(FieldType);

                // Arrays whose innermost element is neither a sub-copy type nor an aliased
                // built-in get only the reference assignment.
                if (!NeedSubCopy(ArrayType, true) && !m_TypeAlias.ContainsKey(ArrayType))
                {
                    Sb += Assign;
                    continue;
                }

                SingleType = false;
                Type MyArrayType = FieldType.GetElementType();
                if (MyArrayType.IsArray)
                {
                    Type SubArrayType = MyArrayType.GetElementType();

                    // Three or more levels of nesting are not unrolled; the field is assigned by
                    // reference.
                    if (SubArrayType.IsArray)
                    {
                        Sb += Assign;
                        continue;
                    }

                    // Rows of sub-copied elements are copied element by element below.
                    if (!NeedSubCopy(SubArrayType, false))
                    {
                        // Each row is copied with Array.Copy over the Dst row's length, so every
                        // Src row must be at least as long as the matching Dst row.
                        Sb += $"\t\tfor (int j = 0; j < Dst.{ThisField.Name}.Length; ++j)\n" +
                            $"\t\t{{\n" +
                            $"\t\t\tArray.Copy(Src.{ThisField.Name}[j], Dst.{ThisField.Name}[j], Dst.{ThisField.Name}[j].Length);\n" +
                            $"\t\t}}\n";
                    }
                    if (NeedSubCopy(SubArrayType, false))
                    {
                        // The outer loop runs over Dst's row count, but the inner loop runs over
                        // the Src row's length.
                        Sb += $"\t\tfor (int j = 0; j < Dst.{ThisField.Name}.Length; ++j)\n" +
                            $"\t\t{{\n" +
                            $"\t\t\t{GetFullClassPath(SubArrayType)}[] MyArray = Dst.{ThisField.Name}[j]," +
                            $"\n\t\t\t\t\tSrcArray = Src.{ThisField.Name}[j];\n" +
                            $"\t\t\tint Length = SrcArray.Length;\n" +
                            $"\n" +
                            $"\t\t\tfor (int i = 0; i < Length; ++i)\n" +
                            $"\t\t\t{{\n" +
                            $"\t\t\t\tMyArray[i].{CopyFunctioName}(SrcArray[i]);\n" +
                            $"\t\t\t}}\n" +
                            $"\t\t}}\n";
                    }

                    // FieldType now names the element type, so the check after the branch queues
                    // it for its own method.
                    FieldType = SubArrayType;
                }
                else
                {
                    // Sub-copied elements are copied element by element below.
                    if (!NeedSubCopy(MyArrayType, false))
                    {
                        // Reached for aliased built-ins such as int[] and for struct elements
                        // admitted by the ForArray test. It copies Dst's length, so Src must hold
                        // at least that many elements.
                        Sb += $"\t\tArray.Copy(Src.{ThisField.Name}, Dst.{ThisField.Name}, Dst.{ThisField.Name}.Length);\n";
                    }

                    FieldType = MyArrayType;
                    if (NeedSubCopy(FieldType, false))
                    {
                        // Example with the default name: a field CFoo[] m_Items, where class CFoo
                        // qualifies, emits a loop calling Dst.m_Items[i].Copy(Src.m_Items[i]), and
                        // CFoo is then queued below.
                        Sb += $"\t\tfor (int i = 0; i < Dst.{ThisField.Name}.Length; ++i)\n" +
                            $"\t\t{{\n" +
                            $"\t\t\tDst.{ThisField.Name}[i].{CopyFunctioName}(Src.{ThisField.Name}[i]);\n" +
                            $"\t\t}}\n";
                    }
                }
            }

            if (NeedSubCopy(FieldType, false))
            {
                if (SingleType)
                {
                    Sb += $"\t\tDst.{ThisField.Name}.{CopyFunctioName}(Src.{ThisField.Name});\n";
                }

                // Queued types are handled after this method's text is closed. Types already in
                // AllFoundType are skipped, which ends the recursion when types refer to each
                // other in a cycle.
                if (!AllFoundType.Contains(FieldType))
                {
                    AllFoundType.Add(FieldType);
                    AllToProcess.Add(FieldType);
                }
            }
        }

        Sb += $"\t}}\n";

        foreach (Type ThisType in AllToProcess)
        {
            Sb += $"\n";
            CreateStatic(ThisType, CopyFunctioName, Sb, AllFoundType);
        }

        if (RootCall)
        {
            // Closes the CPredictionCopy class opened by the root call.
            Sb += $"}}";
        }

        return Sb.ToString();
    }

    /// <summary>
    /// With SavedObj null, returns a new list of recorded leaf values. With a list from an earlier
    /// call, compares the graph against it and returns that same list.
    /// </summary>
    static public List<object> CompareEverything(object Root, List<object> SavedObj = null)
    {
        int Index = 0;
        return CompareEverything(Root, SavedObj, ref Index);
    }

    /// <summary>
    /// Walks Root's fields depth first. Index is the position in SavedObj and is shared by
    /// reference across the whole walk, so a compare run must visit leaves in exactly the order of
    /// the save run. AllParents builds a path such as ".CRoot.CChild[2]" for warnings. A null Root,
    /// including a null field or element, adds and checks nothing.
    /// </summary>
    static public List<object> CompareEverything(object Root, List<object> SavedObj, ref int Index, bool Saving = false, string AllParents = null
        , int ArrayIndex = -1)
    {
        if (Root == null)
            return SavedObj;

        BindingFlags Filter = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        Type MyType = Root.GetType();
        FieldInfo[] AllFields = MyType.GetFields(Filter);

        if (SavedObj == null)
        {
            // Saving mode is set once, at the top level, and passed down to every nested call.
            Saving = true;
            SavedObj = new List<object>();
        }
        AllParents += $".{MyType.Name}";
        if (ArrayIndex >= 0)
            AllParents += $"[{ArrayIndex}]";

        foreach (FieldInfo ThisField in AllFields)
        {
            Type FieldType = ThisField.FieldType;
            string FieldTypeName = FieldType.Name;
            object MyValue = ThisField.GetValue(Root);

            if (FieldType.IsArray)
            {
                Array MyArray = MyValue as Array;
                if (MyArray == null)
                    continue;

                Type ArrayType = GetElementWithinArray(FieldType);

                // Arrays whose innermost element fails NeedSubCopy with ForArray true, such as
                // int[] or string[], are neither recorded nor compared.
                if (!NeedSubCopy(ArrayType, true))
                    continue;

                Type MyArrayType = FieldType.GetElementType();

                if (MyArrayType.IsArray)
                {
                    Type SubArrayType = MyArrayType.GetElementType();

                    // Deeper nesting is skipped, in step with the reference assignment in
                    // CreateStatic.
                    if (SubArrayType.IsArray)
                        continue;

                    bool SubCopy = NeedSubCopy(SubArrayType, false);
                    if (MyArrayType.Name != nameof(String))
                    {
                        for (int j = 0; j < MyArray.Length; j++)
                        {
                            Array MySubArray = MyArray.GetValue(j) as Array;
                            if (MySubArray == null)
                                continue;
                            for (int i = 0; i < MySubArray.Length; i++)
                            {
                                if (SubCopy)
                                {
                                    // Elements of a jagged array are labelled with the row index
                                    // j, not with their column.
                                    CompareEverything(MySubArray.GetValue(i), SavedObj, ref Index, Saving, AllParents, j);
                                }
                                else
                                {
                                    CompareValue(MySubArray.GetValue(i), SavedObj, ref Index, Saving, AllParents, ThisField, j);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (FieldTypeName != nameof(String))
                    {
                        // SubCopy decides once for the whole array whether each element is walked
                        // as an object or handled as a single value.
                        bool SubCopy = NeedSubCopy(FieldType, false);
                        for (int i = 0; i < MyArray.Length; i++)
                        {
                            if (SubCopy)
                            {
                                CompareEverything(MyArray.GetValue(i), SavedObj, ref Index, Saving, AllParents, i);
                            }
                            else
                            {
                                CompareValue(MyArray.GetValue(i), SavedObj, ref Index, Saving, AllParents, ThisField, i);
                            }
                        }
                    }
                }
            }
            else
            {
                // A sub-copy object is entered as a whole, and its own fields become leaves under
                // an extended path.
                if (NeedSubCopy(FieldType, false))
                {
                    CompareEverything(MyValue, SavedObj, ref Index, Saving, AllParents);
                }
                else
                {
                    CompareValue(MyValue, SavedObj, ref Index, Saving, AllParents, ThisField);
                }
            }
        }

        return SavedObj;
    }

    /// <summary>
    /// In save mode, appends Value. Otherwise reads the entry at Index, which must exist, and logs
    /// a warning when the two differ. Index advances in both modes, so later leaves stay aligned.
    /// </summary>
    public static void CompareValue(object Value, List<object> SavedObj, ref int Index, bool Saving
        , string Parents, FieldInfo Field, int ArrayIndex = -1)
    {
        if (Saving)
        {
            SavedObj.Add(Value);
        }
        else
        {
            object ThisObj = SavedObj[Index];
            // Values are compared by their ToString text, and a null on exactly one side also
            // counts as a difference. Example: a saved 3 and a current 4 for m_Score under
            // ".CRoot" logs ".CRoot->m_Score : '4' isn't '3'".
            if ((Value != null && ThisObj != null && !Value.ToString().Equals(ThisObj.ToString())) || (Value == null ^ ThisObj == null))
            {
                UnityEngine.Debug.LogWarningFormat("{0}->{1}{2} : '{3}' isn't '{4}'\n",
                    Parents, Field.Name, (ArrayIndex >= 0 ? $"[{ArrayIndex}]" : string.Empty), Value, SavedObj[Index]);
            }
        }
        ++Index;
    }
}
