using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// Defines errors enum
    /// </summary>
    public enum Errors
    {
        /// <summary> Нет ошибок (No errors)(-1)</summary>
        NoError = -1,
        /// <summary> Пусты операнды (Empty operands)(0)</summary>
        EmptyElements,
        /// <summary> Пусты операторы (Empty operators)(1)</summary>
        EmptyOperators,
        /// <summary> Функция не определена (Function is not defined)(2)</summary>
        NotDefined,
        /// <summary> Количество переменных равно количеству уравнений. Системы из нелинейных уравнений не поддерживаются (The number of variables is equal to the number of equations. Nonlinear systems are not supported)(3)</summary>
        SystemsNotSupported,
        /// <summary> Аргумент должен быть нехарактеристической скалярной величиной (The argument must be a non-characteristic scalar quantity)(4)</summary>
        ArgumentMustBeScalar,
        /// <summary> Пределы интегрирования должны быть целыми числами (Limits of integration must be integer)(5)</summary>
        LimitsMustBeInteger,
        /// <summary> Ошибка приведения типа (тип не совпадает с заданным, значение выходит за пределы) (Error type conversion (type does not match the specified, the value is out of range))(6)</summary>
        TypeConversionError,
        /// <summary> Аргумент не может быть равен нулю (Argument can not be equal to zero)(7)</summary>
        ArgumentCanNotBeZero,
        /// <summary> Нет результата (No result)(8)</summary>
        NoResult,
        /// <summary> Критическая ошибка (Critical error)(9)</summary>
        CriticalError,
        /// <summary> Восстановление параметров (Parameter Restore)(10)</summary>
        RestorationStarted,
        /// <summary> Неопределенность результата (Uncertainty of the result)(11)</summary>
        Uncertainty,
        /// <summary> Аргумент должен быть положительным целым числом (Argument must be a positive integer)(12)</summary>
        ArgumentMustBePositiveInteger,
        /// <summary> Неверные параметры округления (Invalid rounding parameters)(13)</summary>
        RoundingCoefficientError,
        /// <summary> Переменная интегрирования не указана (The variable of integration is not specified)(14)</summary>
        VariableOfIntegrationNotSpecified,
        /// <summary> Пределы интегрирования должны быть вещественными числами (The limits of integration must be real)(15)</summary>
        LimitsMustBeReal,
        /// <summary> Вещественных корней не существует (Real roots do not exist)(16)</summary>
        NoRealRoots,
        /// <summary> Cистемы из неравенств не поддерживаются (Systems of inequalities are not supported)(17)</summary>
        InequalitiesNotSupported,
        /// <summary> Файл не найден (File not found)(18)</summary>
        CanNotFindFile,
        /// <summary> Ошибка при инициализации XMCD-файла (Error in the initialization of the XMCD file)(19)</summary>
        CanNotStartsWithNumber,
        /// <summary> Не могу отобразить контрол (Can not display control)(20)</summary>
        ControlCanNotBeDisplayed,
        /// <summary> Не могу распознать XMCD файл (Can not recognize the XMCD file)(21)</summary>
        XMCDFileCanNotBeFullyParsed,
        /// <summary> Действительная часть должна быть больше 0 (The real part must be greater than 0) (22)</summary>
        RealPartMustBeMoreThanZero,
        /// <summary> Не могу полностью сохранить изменения в XMCD файле (Can not save all the changes in the XMCD file)(23)</summary>
        XMCDFileCanNotBeFullySaved,
        /// <summary> Один из аргументов имеет другую размерность (One of the arguments is a different dimension)(24)</summary>
        DimensionsDifferent,
        /// <summary> Операция отменена пользователем (Operation undone by the user)(25)</summary>
        ProcessingInterruptedByUser,
        /// <summary> Аргумент должен быть вектором (Argument must be a vector)(26)</summary>
        ArgumentMustBeVector,
        /// <summary> Для открытия файла требуется более совершенная версия программы (Requires a more perfect version of the program to open the file)(27)</summary>
        FileRequiresNewerProgram,
        /// <summary> Для открытия файла требуется более совершенная версия плагина (Requires a more perfect version of the plugin to open the file)(28)</summary>
        FileRequiresNewerPlugin,
        /// <summary> Файл ресурсов, требуемый для работы плагина, не найден (The file of resources required for the Plugin is not found)(29)</summary>
        FileRequiresForPlugin,
        /// <summary> Обнаружены предупреждения при открытии файла (Possible compatibility problems when load)(30)</summary>
        AlertsOccuredOnFileOpen,
        /// <summary> При открытии файла обнаружены ошибки (Load errors)(31)</summary>
        FileCanBeOpenedWithErrors,
        /// <summary> Плагин невозможно включить (Unable to enable Plugin)(32)</summary>
        PluginCannotBeEnabled,
        /// <summary> Для включения плагина требуется более совершенная версия программы (Requires a more perfect version of the program to enable the plugin)(33)</summary>
        PluginRequiresNewerProgram,
        /// <summary> Для включения плагина требуется более совершенная версия плагина (Requires a more perfect version of the plugin to enable the plugin)(34)</summary>
        PluginRequiresNewerPlugin,
        /// <summary> Файл ресурсов, требуемый для работы плагина, не найден (The file of resources required for the Plugin is not found)(35)</summary>
        PluginRequiresForPlugin,
        /// <summary> Обнаружены предупреждения при включении плагина (Possible load problems when Plugin enable)(36)</summary>
        AlertsOccuredOnPluginOpen,
        /// <summary> Обнаружены ошибки при включении плагина (Plugin enable errors)(37)</summary>
        PluginCanBeOpenedWithErrors,
        /// <summary> Указан неверный домен или IP (Wrong Domain or IP specified)(38)</summary>
        WrongDomainOrIpSpecified,
        /// <summary> Указан неверный login (Wrong login specified)(39)</summary>
        WrongLoginNameSpecified,
        /// <summary> Указан неверный пароль (Wrong password specified)(40)</summary>
        WrongPasswordSpecified,
        /// <summary> Указан неверный ID-сессии (Wrong ID session specified)(41)</summary>
        WrongSessionIdSpecified,
        /// <summary> Функция не определена (Undefined function)(42)</summary>
        FunctionNotDefined,
        /// <summary> Результат больше максимального допустимого положительного числа (The result is greater than max positive acceptable)(43)</summary>
        ResultIsAboveMaxAllowedPositiveNumber,
        /// <summary> Результат меньше минимального допустимого отрицательного числа (The result is less than min negative acceptable)(44)</summary>
        ResultIsBelowMinAllowedNegativeNumber,
        /// <summary> Аргумент должен быть строковым (Argument must be a string)(45)</summary>
        ArgumentMustBeString,
        /// <summary> Фрагмент текста не может быть распознан (Text can not be recognized)(46)</summary>
        CanNotParseString,
        /// <summary> Не подходят аргументы (Wrong arguments)(47)</summary>
        WrongArguments,
        /// <summary> Данное действие невозможно выполнить с обычным текстом (This action can not be performed with regular text)(48)</summary>
        ActionCouldNotBePerformedWithText,
        /// <summary> Результат больше максимального допустимого для типа Byte (the result of calculation is above maximal possible for Byte type)(49)</summary>
        ResultIsAboveMaxAllowedForByte,
        /// <summary> Неизвестный формат файла (Unknown file format)(50)</summary>
        FileHasWrongFormat,
        /// <summary> файл пуст (File is empty)(51)</summary>
        FileIsEmpty,
        /// <summary> Результат не может быть больше увеличенного числа (не попадает в отрезок: от 10^(-2*Разрядность) до 10^(2*Разрядность)) (The result cannot be more than increased number (fall within the segment: from 10^(-2 * Bits) to 10^(2 * Bits)))(52)</summary>
        ResultIsAboveMaxAllowedWhenIncreasing,
        /// <summary> Результат не может быть меньше уменьшенного числа (не попадает в отрезок: от 10^(-2*Разрядность) до 10^(2*Разрядность)) (The result can be less reduced number (fall within the segment: 10^(-2 * Bits) to 10^(2 * Bits)))(53)</summary>
        ResultIsBelowMinAllowedWhenDecreasing,
        /// <summary> Операция, включающая совместное использование двух сильно разнящихся по величине чисел (от 10^(-2*Разрядность) до 10^(2*Разрядность)), не может быть выполнена. Встроенный тип не может содержать результат (Operation, that includes widespread use of two wildly varying in magnitude numbers (from 10^(-2 * Bits) to 10^(2 * Bits)), can not be completed. The built-in type can not contain result)(54)</summary>
        IncreaseMaximumNumberLength,
        /// <summary> Переданы неверные аргументы. В функции должны передаваться переменные (Invalid arguments. Arguments must be specified as variables)(55)</summary>
        VariablesShouldBeDefinedForArgumentFunctions,
        /// <summary> Значение системы счисления должна быть больше 2-х и не может быть равна 1 (Base must be greater than 2 and cannot be 1)(56)</summary>
        NumeralSystemBaseError,
        /// <summary> Деление на ноль невозможно (Division by zero is impossible)(57)</summary>
        DivisionByZero,
        /// <summary> Логарифм от нуля не определен (Logarithm is not defined for zero) (58)</summary>
        LogarithmOfZeroIsNotDefined,
        /// <summary> Аргумент должен быть вещественным числом (Argument must be a real number) (59)</summary>
        ArgumentMustBeRealNumber,
        /// <summary> Число строк или столбцов не совпадает (The number of rows or columns does not match)(60)</summary>
        NumberOfRowsOrColumnsDoNotMatch,
        /// <summary> Матрицы не совпадают по размерам (Matrix dimensions do not match)(61)</summary>
        MatricesDoNotMatch,
        /// <summary> Матрица, выступающая в роли делителя, должна быть квадратной (Divisor matrix must be square)(62)</summary>
        DivisorMatrixMustBeSquare,
        /// <summary> Векторное произведение не может быть рассчитано (Vector product does not exist)(63)</summary>
        CrossProductCanNotBeCalculated,
        /// <summary> Нет результата (No result)(64)</summary>
        CanNotCalculate,
        /// <summary> Матрица должна быть квадратной (Matrix must be square)(65)</summary>
        MatrixMustBeSquare,
        /// <summary> Факториал не определен для этого числа (Factorial is undefined for this)(66)</summary>
        FactorialNotDefined,
        /// <summary> Матрица не имеет обратной (The matrix has no inverse)(67)</summary>
        MatrixNoninvertible,
        /// <summary> Этот пример вставить нельзя (This example can not be inserted)(68)</summary>
        ExampleIncorrect,
        /// <summary> Аргумент должен быть матрицей или вектором (Argument must be a matrix or vector)(69)</summary>
        ArgumentMustBeMatrixOrVector,
        /// <summary> Решений для данных уравнений не найдено (No solutions found for this equation)(70)</summary>
        CanNotSolve,
        /// <summary> Основание логарифма не может быть равно нулю (Logarithm base can not be equal to zero)(71)</summary>
        LogarithmCanNotBeZeroBase,
        /// <summary> Основание логарифма не может быть равно 1 (Logarithm base cannot be 1)(72)</summary>
        LogarithmCanNotBeOneBase,
        /// <summary> Ошибка при вставке матрицы (Error when inserting matrix)(73)</summary>
        CanNotParseMatrix,
        /// <summary> Единицы измерения не совпадают (Units do not match)(74)</summary>
        UnitsDontMatch,
        /// <summary> Не могу вставить (Can not insert)(75)</summary>
        CanNotInsert,
        /// <summary> Не могу распознать выражение (Can not parse)(76)</summary>
        CanNotParse,
        /// <summary> Выделить выражение (Select expression)(77)</summary>
        SelectExpression,
        /// <summary> Не могу выполнить экспорт выражения (Can not complete export of the expression)(78)</summary>
        ExportError,
        /// <summary> Единицы измерения не совместимы. Невозможно выполнить данную операцию с числами, имеющими единицы измерения (Units of measure are not compatible. It is not possible to perform the operation with numbers having units of measurement)(79)</summary>
        OperationCanNotBePerformedWithUnits,
        /// <summary> Данный тип аргумента не подходит для данной функции. Используйте тип определения функции: '.u' для единиц измерения и &apos;'.t' для текстовых строк (The type of argument is not suitable for this function. Use a type function is '.u' for units and '.t' for text strings)(80)</summary>
        ArgumentDoesNotMatchToExpectedKind,
        /// <summary> Невозможно визуализировать настолько длинное выражение (It is impossible to visualize so long expression)(81)</summary>
        EquationTooLongForVisualisation,
        /// <summary> Результат помещен в буфер обмена (Result is placed in the clipboard)(82)</summary>
        ResultPlacedToClipboard,
        /// <summary> Подсветить переменные (Variables highlight)(83)</summary>
        HighlightVariable,
        /// <summary> Назначить переменную (Variables Assign)(84)</summary>
        AssignVariable,
        /// <summary> Файл не существует (File not exists) (85)</summary>
        FileNotExists,
        /// <summary> Заполните имя файла (Fill in a file name) (86)</summary>
        FillInFileName,
        /// <summary> Файл с таким именем уже существует. Продолжить? (File with that name already exists. Continue?) (87)</summary>
        FileAlreadyExistsContinue,
        /// <summary> Нет соответствующего элекмента (No applicable element) (88)</summary>
        NoElementByIndex,
        /// <summary> Пароль не может быть пустым (Password cannot be empty) (89)</summary>
        PasswordCannotBeEmpty,
        /// <summary> Введеные пароли не совпадают (Entered passwords do not match) (90)</summary>
        PasswordEntriesDoNotMatch,
        /// <summary> Неверный пароль (Wrong password) (91)</summary>
        PasswordDoesNotMatch,
        /// <summary> Значение выходного параметра не определено (The value of the output parameter is not defined) (92)</summary>
        ProcedureOutputValueIsUndefined,
        /// <summary> Переменная не определена (Variable is not defined) (93)</summary>
        UnresolvedVariable,
        // Names the symbolic part (009) uses for the errors above.
        DivisionBy0 = DivisionByZero,
        DivideByZero = DivisionByZero,
        Indeterminatenness = Uncertainty,
        SyntaxError = CanNotParse,
        // Name the regions of the worksheet (002) use for "no error".
        Null = NoError,
        // Names the numeric part (006) uses for the errors above.
        ArgNotValid = WrongArguments,
        ComplexMatrixMultiplication = NumberOfRowsOrColumnsDoNotMatch,
        ComplexMatrixSum = MatricesDoNotMatch,
        DeterminentOf0 = MatrixNoninvertible,
        ErrorFile = CanNotCalculate,
        IntegerOnly = ArgumentMustBePositiveInteger,
        InvalidArgsNumber = NoElementByIndex,
        Non1x1Matrix = ArgumentMustBeMatrixOrVector,
        NonConformal = CrossProductCanNotBeCalculated,
        NumberTooBig = ResultIsAboveMaxAllowedPositiveNumber,
        RectangularMatrix = MatrixMustBeSquare,
        SquaredMatrixRequired = DivisorMatrixMustBeSquare,
        UnctionalUnits = UnitsDontMatch,
        Undefined = NotDefined,
        UnresolvedFunction = FunctionNotDefined,
        UnsupportedType = TypeConversionError,
        WrongVector = ArgumentMustBeVector,
        // Names the special functions plugin (003) uses for the errors above.
        EqualityExpected = InequalitiesNotSupported,
        GammaOutOfBounds = RealPartMustBeMoreThanZero,
        IncompleteExpression = VariableOfIntegrationNotSpecified,
        InvalidCalculation = CanNotSolve,
        NaturalNumberExpected = ArgumentMustBePositiveInteger,
        NotMatrix = ArgumentMustBeMatrixOrVector,
        NumberExpected = LimitsMustBeReal,
        NumListExpected = ArgumentMustBeRealNumber,
        SimpleVarExpected = VariablesShouldBeDefinedForArgumentFunctions,
        WholeNumberExpected = LimitsMustBeInteger,
        // Names the evaluator (002 Decision) uses for the errors above.
        UnknownError = CriticalError,
        VariableExpected = CanNotStartsWithNumber,
        CommandExpected = CanNotParse,
        UnknownSyntax = CanNotParse,
        InvalidMatrixSize = NoElementByIndex,
        UndefinedException = NoResult,
        NotBuiltinExpression = WrongArguments,
        TooManyArguments = WrongArguments,
        // Names the worksheet file plugin (008) uses: no error, and the file's version checks.
        Ok = NoError,
        Plugin_VersionBeyond = FileRequiresNewerProgram,
        Plugin_OK = FileRequiresNewerPlugin,
        Plugin_VersionNotRecognized = FileRequiresForPlugin,
        Plugin_VersionList = AlertsOccuredOnFileOpen,
        Plugin_VersionContinue = FileCanBeOpenedWithErrors
    }
}
