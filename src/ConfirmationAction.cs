namespace SignView
{
    // 확인 대화 결과로 수행할 동작을 정의하는 열거형
    public enum ConfirmationAction
    {
        /// <summary>
        /// Default value, where no follow-up action is taken.
        /// </summary>
        None,
        OpenNewDocument,
        AddPage,
    }
}
